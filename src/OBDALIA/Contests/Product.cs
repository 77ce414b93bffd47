/*
 * MiscProductData links a product to a card series, an open flag and an optional flash sale, and
 * Product uses it as its extra data.
 */
using System;

namespace OBDALIA.Contests
{
	public class MiscProductData
	{
		public string CardSeriesId;
		public bool Open;
		public FlashSale Sale;
	}

    public class FlashSale
    {
        public DateTime StartsAt { get; set; }
        public DateTime EndsAt { get; set; }
        public string IconType { get; set; }
        public string DeepLink { get; set; }
        public string Text { get; set; }
        public bool IsActive
        {
            get
            {

				// Both bounds are strict, so at exactly StartsAt or EndsAt the sale is inactive.
				return OBDALIA.Utils.DateUtils.ServerTime > StartsAt && OBDALIA.Utils.DateUtils.ServerTime < EndsAt;
            }
        }
    }

    public class Product : BaseProduct<MiscProductData>
    {
	}
}
