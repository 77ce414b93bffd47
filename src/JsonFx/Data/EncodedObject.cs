/*
 * Wraps an object that travels in JSON as a single base64 string of its UTF-8 JSON text. The
 * string from the JSON constructor is decoded lazily on the first Get and the result is cached,
 * while Set replaces the object directly.
 */
using OBDALIA.Utils;

namespace JsonFx.Data {
	using System;
    using JsonFx.Json;
    using JsonFx.Utils;
	using System.Text;

	public class EncodedObject<T> : IJsonSerializable where T:class
	{
		private T _obj;
		private string _encodedData;

		
        private static readonly UTF8Encoding _charEncoding = new UTF8Encoding(false);
		
		public EncodedObject()
		{
		}

		[JsonConstructor]
		public EncodedObject(string encodedData)
		{
			_encodedData = encodedData;
		}

		public void WriteJson(JsonWriter writer)
		{
			var data = this.Get ();
			// With no object, the writer emits a JSON null instead of an encoded string.
			if (data == null) {
				writer.Write(data);
			} else {					
				// Base64 text needs no JSON escaping, so it is written raw between quotes.
				writer.TextWriter.Write("\"" + this.Encode ()+"\"");
			}
		}
		
		public string Encode(){
			var json = JsonFxUtils.GetJsonString(this.Get ());
			var jsonBytes = _charEncoding.GetBytes (json);
			string base64 = Convert.ToBase64String (jsonBytes);

			return base64;
		}

		public T Get()
		{
			// Decoding happens only while no object is held, so after Set the stored string is
			// ignored.
			if (_obj == null && !string.IsNullOrEmpty(_encodedData)) 
			{
				byte[] b64Arry = Convert.FromBase64String (_encodedData);
				var json = _charEncoding.GetString(b64Arry);
				_obj = JsonFxUtils.GetObjectFromJson<T> (json);
			}

			return _obj;
		}

		public void Set(T d)
		{
			_obj = d;
		}

		public static implicit operator T (EncodedObject<T> d)
		{
			return d == null ? null : d.Get();
		}
	}
}
