/*
 * Lazily creates one shared OrderViewModel on first access and returns that instance afterwards.
 */
namespace OrderProcess.ViewModel
{
	public class ViewModelLocator
	{
		private static OrderViewModel orderViewModel;

		public static OrderViewModel OrderViewModel
		{
			get
			{
				return orderViewModel ?? (orderViewModel = new OrderViewModel());
			}
		}
	}
}
