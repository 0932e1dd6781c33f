/*
 * Code-behind whose constructor loads this dictionary's resources from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Core.Maui.Resources.Themes.Generated;

public partial class Radius : ResourceDictionary
{
	public Radius()
	{
		InitializeComponent();
	}
}
