/*
 * Code-behind whose constructor fills this resource dictionary from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Core.Maui.Resources.Themes.Generated;

public partial class Motion : ResourceDictionary
{
	public Motion()
	{
		InitializeComponent();
	}
}
