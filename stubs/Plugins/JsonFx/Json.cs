// Stand-in for the JsonFx JSON library (attributes, reader, writer), handing on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NJ = Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonNameAttribute : Attribute
	{
		public enum ReadWriteMode { ReadWrite }

		public JsonNameAttribute(string name, ReadWriteMode mode = ReadWriteMode.ReadWrite) { Name = name; }

		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class JsonIgnoreAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Constructor)]
	public class JsonConstructorAttribute : Attribute { }

	/// <summary>The marked property, field or parameterless method is the object's whole JSON value.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
	public class JsonValueAttribute : Attribute { }

	/// <summary>The marked static method builds the type from a JSON scalar.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class JsonFactoryMethodAttribute : Attribute { }

	public interface IJsonSerializable
	{
		void WriteJson(JsonWriter writer);
	}

	public static class JsonReader
	{
		public static T Deserialize<T>(string json)
		{
			return Deserialize(json, typeof(T)) is T t ? t : default(T);
		}

		public static object Deserialize(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			using (var reader = new NJ.JsonTextReader(new StringReader(json)))
				return FxJson.Reading.Deserialize(reader, type);
		}
	}

	public class JsonWriter
	{
		readonly bool _prettyPrint;

		public JsonWriter(TextWriter output, bool prettyPrint = false)
		{
			TextWriter = output;
			_prettyPrint = prettyPrint;
		}

		public TextWriter TextWriter { get; private set; }

		public void Write(object value)
		{
			var w = new NJ.JsonTextWriter(TextWriter) { CloseOutput = false, Formatting = _prettyPrint ? NJ.Formatting.Indented : NJ.Formatting.None };
			FxJson.Writing.Serialize(w, value);
			w.Flush();
		}
	}

	/// <summary>The naming and member rules of the wire format, as Newtonsoft settings.</summary>
	static class FxJson
	{
		internal static readonly NJ.JsonSerializer Reading = Make(NJ.NullValueHandling.Ignore), Writing = Make(NJ.NullValueHandling.Include);

		static NJ.JsonSerializer Make(NJ.NullValueHandling nulls)
		{
			var s = NJ.JsonSerializer.Create(new NJ.JsonSerializerSettings {
				ContractResolver = new Resolver(),
				DateParseHandling = NJ.DateParseHandling.None,
				NullValueHandling = nulls,
				ConstructorHandling = NJ.ConstructorHandling.AllowNonPublicDefaultConstructor,
				ObjectCreationHandling = NJ.ObjectCreationHandling.Replace,
			});
			s.Converters.Add(new AttributeConverter(true));
			s.Converters.Add(new AttributeConverter(false));
			s.Converters.Add(new EnumConverter());
			s.Converters.Add(new DateConverter());
			s.Converters.Add(new PlainObjectConverter());
			return s;
		}

		internal static bool Visible(MethodInfo m)
		{
			return m != null && (m.IsPublic || m.IsFamily || m.IsFamilyOrAssembly);
		}

		class Resolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				var members = new List<MemberInfo>();
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (var m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						var f = m as FieldInfo;
						var p = m as PropertyInfo;
						bool shown = f != null ? (f.IsPublic || f.IsFamily || f.IsFamilyOrAssembly)
							: p != null && p.SetMethod != null && p.GetIndexParameters().Length == 0 && (Visible(p.GetMethod) || Visible(p.SetMethod));
						if (shown && !m.IsDefined(typeof(JsonIgnoreAttribute), true) && !members.Any(x => NameOf(x) == NameOf(m)))
							members.Add(m);
					}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, NJ.MemberSerialization memberSerialization)
			{
				var prop = base.CreateProperty(member, memberSerialization);
				prop.PropertyName = NameOf(member);
				prop.Readable = !(member is PropertyInfo p) || Visible(p.GetMethod);
				prop.Writable = !(member is FieldInfo f) || !f.IsInitOnly;
				return prop;
			}

			static string NameOf(MemberInfo member)
			{
				var name = member.GetCustomAttribute<JsonNameAttribute>(true);
				return name != null ? name.Name : NameResolver.CSharpToJson(member.Name);
			}
		}

		/// <summary>Types marked with [JsonValue], [JsonFactoryMethod], [JsonConstructor] or implementing IJsonSerializable.</summary>
		class Shape
		{
			public MemberInfo Value;
			public MethodInfo Factory;
			public ConstructorInfo Ctor;
			public bool Custom;
			public bool Writes { get { return Value != null || Custom; } }
			public bool Any { get { return Writes || Factory != null || Ctor != null; } }
		}

		static readonly ConcurrentDictionary<Type, Shape> Shapes = new ConcurrentDictionary<Type, Shape>();

		static Shape ShapeOf(Type t)
		{
			return Shapes.GetOrAdd(t, type => {
				const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic;
				return new Shape {
					Value = type.GetMembers(all | BindingFlags.Instance).FirstOrDefault(m => m.IsDefined(typeof(JsonValueAttribute), true)),
					Factory = type.GetMethods(all | BindingFlags.Static).FirstOrDefault(m => m.IsDefined(typeof(JsonFactoryMethodAttribute), true)),
					Ctor = type.GetConstructors(all | BindingFlags.Instance).FirstOrDefault(c => c.IsDefined(typeof(JsonConstructorAttribute), true)),
					Custom = typeof(IJsonSerializable).IsAssignableFrom(type),
				};
			});
		}

		static string Fold(string name)
		{
			return name.Replace("_", "").ToLowerInvariant();
		}

		static object ToObject(JToken token, Type type, NJ.JsonSerializer serializer)
		{
			if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			return token.ToObject(type, serializer);
		}

		/// <summary>One instance writes (and reads) [JsonValue]/IJsonSerializable types, the other only reads constructor/factory types.</summary>
		class AttributeConverter : NJ.JsonConverter
		{
			readonly bool _writes;

			public AttributeConverter(bool writes) { _writes = writes; }

			public override bool CanWrite { get { return _writes; } }

			public override bool CanConvert(Type t)
			{
				var s = ShapeOf(t);
				return _writes ? s.Writes : s.Any && !s.Writes;
			}

			public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
			{
				var custom = value as IJsonSerializable;
				if (custom != null) {
					var text = new StringWriter(CultureInfo.InvariantCulture);
					custom.WriteJson(new JsonWriter(text));
					writer.WriteRawValue(text.ToString());
					return;
				}
				var m = ShapeOf(value.GetType()).Value;
				var v = m is PropertyInfo p ? p.GetValue(value) : m is MethodInfo mi ? mi.Invoke(value, null) : ((FieldInfo)m).GetValue(value);
				serializer.Serialize(writer, v);
			}

			public override object ReadJson(NJ.JsonReader reader, Type type, object existing, NJ.JsonSerializer serializer)
			{
				if (reader.TokenType == NJ.JsonToken.Null) return null;
				var s = ShapeOf(type);
				var token = JToken.Load(reader);
				if (token is JObject obj && s.Value == null && s.Factory == null) {
					object o;
					if (s.Ctor != null) {
						var args = new List<object>();
						foreach (var par in s.Ctor.GetParameters()) {
							var key = obj.Properties().FirstOrDefault(x => Fold(x.Name) == Fold(par.Name));
							args.Add(key == null ? (par.ParameterType.IsValueType ? Activator.CreateInstance(par.ParameterType) : null) : ToObject(key.Value, par.ParameterType, serializer));
							if (key != null) key.Remove();
						}
						o = s.Ctor.Invoke(args.ToArray());
					} else {
						o = Activator.CreateInstance(type, true);
					}
					using (var rest = obj.CreateReader())
						serializer.Populate(rest, o);
					return o;
				}
				if (s.Factory != null)
					return s.Factory.Invoke(null, new[] { ToObject(token, s.Factory.GetParameters()[0].ParameterType, serializer) });
				if (s.Ctor != null)
					return s.Ctor.Invoke(new[] { ToObject(token, s.Ctor.GetParameters()[0].ParameterType, serializer) });
				var made = Activator.CreateInstance(type, true);
				if (s.Value is PropertyInfo vp) vp.SetValue(made, ToObject(token, vp.PropertyType, serializer));
				else if (s.Value is FieldInfo vf) vf.SetValue(made, ToObject(token, vf.FieldType, serializer));
				return made;
			}
		}

		/// <summary>An enum is written by its ToString name (of two names for one value, e.g. GameType.CASUAL = SCRIMMAGE, the one ToString gives).</summary>
		class EnumConverter : StringEnumConverter
		{
			public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer) { writer.WriteValue(value.ToString()); }
		}

		/// <summary>ISO-8601 UTC ("2016-06-01T12:00:00Z"); null or absent reads as DateTime.MinValue.</summary>
		class DateConverter : NJ.JsonConverter
		{
			public override bool CanConvert(Type t) { return t == typeof(DateTime) || t == typeof(DateTime?); }

			public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
			{
				var d = (DateTime)value;
				if (d.Kind == DateTimeKind.Local) d = d.ToUniversalTime();
				writer.WriteValue(d.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
			}

			public override object ReadJson(NJ.JsonReader reader, Type type, object existing, NJ.JsonSerializer serializer)
			{
				if (reader.TokenType == NJ.JsonToken.Null || (reader.Value as string) == "")
					return type == typeof(DateTime) ? DateTime.MinValue : (object)null;
				if (reader.Value is DateTime d) return d;
				return DateTime.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture,
					DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			}
		}

		/// <summary>Untyped values (and Hashtables) read as Dictionary&lt;string, object&gt;, object[], int/long, double, string, bool.</summary>
		class PlainObjectConverter : NJ.JsonConverter
		{
			public override bool CanWrite { get { return false; } }

			public override bool CanConvert(Type t) { return t == typeof(object) || t == typeof(Hashtable); }

			public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer) { throw new NotSupportedException(); }

			public override object ReadJson(NJ.JsonReader reader, Type type, object existing, NJ.JsonSerializer serializer)
			{
				var v = Plain(JToken.Load(reader));
				return type == typeof(Hashtable) && v != null ? new Hashtable((IDictionary)v) : v;
			}

			static object Plain(JToken t)
			{
				switch (t.Type) {
					case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
					case JTokenType.Array: return t.Select(Plain).ToArray();
					case JTokenType.Integer:
						var v = ((JValue)t).Value;
						return v is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v;
					default: return ((JValue)t).Value;
				}
			}
		}
	}
}

namespace Pathfinding.Serialization.JsonFx { }
