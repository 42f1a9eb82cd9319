// A rule on which coin products the store shows; UICoinStore names its row type.
public class ProductConstraint
{
	public class ProductRow
	{
	}
}
