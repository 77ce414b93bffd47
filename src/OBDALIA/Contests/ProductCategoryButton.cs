/*
 * A DataButton that reports its ProductCategory when its toggle turns on.
 */
namespace OBDALIA.Contests
{
	public class ProductCategoryButton : DataButton<ProductCategory> { }
}
