/*
 * Fixed set of device id kinds built on StringEnum. The private constructor means the three static
 * fields are the only instances made here, each with an upper-case key and a lower-case name.
 * FindByKey and Values leave lookup and listing to GenericEnum.
 */
using JsonFx.Json;
using OBDALIA.ObjectRegistry;
using OBDALIA.Serialization;
using OBDALIA.Utils;

namespace OBDALIA.Renrevel.Account
{
    public class DeviceIdType : StringEnum
    {
        private DeviceIdType(string key, string name)
            : base(key, name)
        {
        }

        public static readonly DeviceIdType IOS = new DeviceIdType("IOS", "ios");
        public static readonly DeviceIdType GOOGLEPLAY = new DeviceIdType("GOOGLEPLAY", "googleplay");
        public static readonly DeviceIdType AMAZON = new DeviceIdType("AMAZON", "amazon");

        /// <summary>
        /// Looks up an existing instance by key, such as "IOS", rather than creating one. The
        /// attribute marks it for the serialization layer.
        /// </summary>
        [JsonFactoryMethod]
        public static DeviceIdType FindByKey(string key)
        {
            return GenericEnum<string>.FindByKey<DeviceIdType>(key);
        }

        public static DeviceIdType[] Values
        {
            get
            {
                return GenericEnum<string>.GetEnumValues<DeviceIdType>();
            }
        }
    }
}
