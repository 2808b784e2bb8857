namespace Mibelix.Banco.Print.Objects
{
	/// <summary>
	/// A sample text object which can be used with Word Processing printing.
	/// This is a simple text object which can be used as a basis for creating your own objects.
	/// </summary>
	internal class DemoTextObject : BlockObject
	{
		#region Constructors
		/// <summary>
		/// Adds nothing to BlockObject; Id and Style keep their defaults.
		/// </summary>
		internal DemoTextObject()
		{
		}

		#endregion

	}
}
