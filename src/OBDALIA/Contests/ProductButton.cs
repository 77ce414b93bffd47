/*
 * A DataButton that reports its Product when its toggle turns on.
 */
namespace OBDALIA.Contests
{
	public class ProductButton : DataButton<Product> { }
}
