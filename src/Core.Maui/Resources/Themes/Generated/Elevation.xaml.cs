/*
 * Code-behind whose constructor loads this dictionary's entries from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Core.Maui.Resources.Themes.Generated;

public partial class Elevation : ResourceDictionary
{
	public Elevation()
	{
		InitializeComponent();
	}
}
