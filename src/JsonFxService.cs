/*
 * Declares no members; its behaviour comes from EncryptedSerializer specialized with
 * JsonFxSerializer.
 */
using JsonFx.Utils;
using TC.Serialization;

public class JsonFxService : EncryptedSerializer<JsonFxSerializer>
{
}
