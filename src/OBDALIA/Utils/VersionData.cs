/*
 * Holds a major.minor.revision version that is parsed from a dotted string and written back as one
 * for JSON, and compares two versions down to a chosen part.
 */
using System;
using JsonFx.Json;

namespace OBDALIA.Utils
{
	public class VersionData
	{
		#region Constructors

		// For cloning
		public VersionData(VersionData versionData)
		{
			Major = versionData.Major;
			Minor = versionData.Minor;
			Revision = versionData.Revision;
		}

		[JsonConstructor]
		public VersionData(string versionString) 
		{
			// Null, empty, "undefined" and "0" are all read as 1.0.0. Any missing part stays 0, so
			// "2" becomes 2.0.0 and "2.5" becomes 2.5.0. A non-numeric part makes int.Parse throw,
			// and parts past the third are ignored.
			if (string.IsNullOrEmpty(versionString) || versionString == "undefined" || versionString == "0")
			{
				versionString = "1.0.0";
			}
				
			var parts = versionString.Split('.');
			Major = int.Parse(parts[0]);

			if (parts.Length > 1)
			{
				Minor = int.Parse(parts[1]);
			}

			if (parts.Length > 2)
			{
				Revision = int.Parse(parts[2]);
			}
		}
		#endregion
		public int Major { get; protected set; }
		public int Minor { get; protected set; }
		public int Revision { get; protected set; }

		/// <summary>
		/// The result follows int.CompareTo: it is negative when this version is the lower one.
		/// </summary>
		public int CompareToMajor(VersionData versionData)
		{
			return Major.CompareTo(versionData.Major);
		}

		public int CompareToMinor(VersionData versionData)
		{
			int comparison = Major.CompareTo(versionData.Major);
			if (comparison == 0)
			{
				comparison = Minor.CompareTo(versionData.Minor);
			}
			return comparison;
		}

		/// <summary>
		/// The parts are compared in order, stopping at the first one that differs, so 1.2.9
		/// against 1.3.0 is negative from Minor alone.
		/// </summary>
		public int CompareToRevision(VersionData versionData)
		{
			int comparison = Major.CompareTo(versionData.Major);
			if (comparison == 0)
			{
				comparison = Minor.CompareTo(versionData.Minor);
			}
			if (comparison == 0)
			{
				comparison = Revision.CompareTo(versionData.Revision);
			}
			return comparison;
		}

		[JsonValue]
		public override string ToString()
		{
			// All three parts are always written, so a version parsed from "2" is serialised as
			// "2.0.0".
			return ToRevisionString();
		}

		public string ToMajorString()
		{
			return string.Format("{0}", Major);
		}

		public string ToMinorString()
		{
			return string.Format("{0}.{1}", Major, Minor);
		}

		public string ToRevisionString()
		{
			return string.Format("{0}.{1}.{2}", Major, Minor, Revision);
		}
	}
}
