/*
 * Converts identifier names between a JSON style of lower-case words joined by underscores and a
 * C# style of capitalised words joined with nothing. Both public methods first break the name into
 * words with SplitWords, then re-case and join those words. For example, "fooBar" becomes "FooBar"
 * in C# style and "foo_bar" in JSON style.
 */
using System;
using System.Collections.Generic;

namespace JsonFx.Json
{
	public abstract class NameResolver
	{
		#region Constructors



		protected NameResolver() {}

		#endregion Constructors

		#region Name Conversion Methods

		/// <summary>
		/// A word of one character is fully upper-cased, and longer words are title-cased, so an
		/// acronym such as "HTML" becomes "Html".
		/// </summary>
		public static string JsonToCSharp(string name)
		{
			string[] words = SplitWords(name);
			for (int i=0; i<words.Length; i++) {
				string word = words[i];
				if (word.Length <= 1) {
					words[i] = word.ToUpper();
				} else {
					words[i] = Char.ToUpper(word[0])+word.Substring(1).ToLower();
				}
			}
			return String.Join(String.Empty, words);
		}

		public static string CSharpToJson(string name)
		{
			string[] words = SplitWords(name);
			for (int i=0; i<words.Length; i++) {
				string word = words[i];
				words[i] = word.ToLower();
			}
			return String.Join("_", words);
		}

		/// <summary>
		/// Null or empty input gives an empty array, so both converters then return an empty
		/// string.
		/// </summary>
		private static string[] SplitWords(string multiword)
		{
			if (String.IsNullOrEmpty(multiword)) {
				return new string[0];
			}

			// Characters that are not letters or digits end a word and are dropped. A word also
			// ends where an upper-case letter follows a lower-case one, and before the last
			// capital of an upper-case run that is followed by a lower-case letter. Digits count
			// as upper case. For example, "HTMLParser" splits into "HTML" and "Parser".
			List<string> words = new List<string>(5);

			// Logic borrowed/refactored from 
			// http://stackoverflow.com/questions/37946/c-sharp-regex-split-camelcase-and-acronyms

			bool lastIsAnUpper = true;
			int wordStart = 0;
			int length = multiword.Length;
			bool upper;
			for (int i=0; i<length; i++) {
				// not a letter or digit skip it
				if (!Char.IsLetterOrDigit(multiword, i)) {
					if (i > wordStart) {
						words.Add(multiword.Substring(wordStart, i-wordStart));
					}
					wordStart = i+1;
					lastIsAnUpper = true;
					continue;
				}

				upper = !Char.IsLower(multiword, i);
				if (lastIsAnUpper) {
					if (!upper && wordStart < i-1) {
						words.Add(multiword.Substring(wordStart, (i-wordStart)-1));
						wordStart = i-1;
					}
				} else if (upper) {
					words.Add(multiword.Substring(wordStart, i-wordStart));
					wordStart = i;
				}
				lastIsAnUpper = upper;
			}
			int last = (length-wordStart);
			if ((last == 1 && Char.IsLetterOrDigit(multiword[wordStart])) ||
				last > 1) {
				words.Add(multiword.Substring(wordStart));
			}

			return words.ToArray();
		}

		#endregion Name Conversion Methods
	}
}
