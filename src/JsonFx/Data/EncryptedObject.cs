/*
 * Wraps an object that travels in JSON as one string made by serializing it to JSON, passing it
 * through GZip.Compress and then Crypto.DESEncrypt. Get runs the same steps in reverse on the
 * stored string the first time it is called and caches the object.
 */
using OBDALIA.Utils;

namespace JsonFx.Data {
    using JsonFx.Json;
    using JsonFx.Utils;

	public class EncryptedObject<T> : IJsonSerializable where T:class
	{
		private T _obj;
		private string _encryptedData;
		
		public EncryptedObject()
		{
		}

		[JsonConstructor]
		public EncryptedObject(string encryptedData)
		{
			_encryptedData = encryptedData;
		}

		public void WriteJson(JsonWriter writer)
		{
			var data = this.Get ();
			if (data == null) {
				writer.Write(data);
			} else {
				writer.TextWriter.Write("\"" + this.Encrypt() + "\"");
			}
		}
		
		public string Encrypt(){
			var json = JsonFxUtils.GetJsonString(this.Get ());
			var gzipped = GZip.Compress(json);
			var encrypted = Crypto.DESEncrypt(gzipped);
			return encrypted;
		}

		public T Get()
		{
			// Runs only while no object is cached, so after Set the stored string is never read.
			if (_obj == null && !string.IsNullOrEmpty(_encryptedData)) 
			{
				string decrypted = Crypto.DESDecrypt (_encryptedData);
				string unzipped = GZip.Decompress(decrypted);
				_obj = JsonFxUtils.GetObjectFromJson<T> (unzipped);

			}

			return _obj;
		}

		public void Set(T d)
		{
			_obj = d;
		}

		public static implicit operator T (EncryptedObject<T> d)
		{
			return d == null ? null : d.Get();
		}
	}
}
