/*
 * Holds a screen width and height for binding and renders them as display text. If either
 * dimension is zero, it shows a localized automatic label; otherwise it fills a localized format
 * string with width and height.
 */
using Microsoft.Extensions.Localization;
using Prism.Mvvm;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
	public class ResolutionViewModel : BindableBase
	{
		private int width;
		private int height;
		private IStringLocalizer localizer;

		public int Width
		{
			get
			{
				return this.width;
			}
			private set
			{
				this.SetProperty(ref this.width, value);
			}
		}

		public int Height
		{
			get
			{
				return this.height;
			}
			private set
			{
				this.SetProperty(ref this.height, value);
			}
		}

		public ResolutionViewModel(int width, int height, IStringLocalizer localizer)
		{
			Width = width;
			Height = height;
			this.localizer = localizer;
		}

		public override string ToString()
		{
			// A single zero is enough, so 1920 by 0 still shows the automatic label.
			if (Width == 0 || Height == 0)
				return localizer["Resolution.Automatic"];
			// Width is passed as argument 0 and Height as argument 1 of the localized format.
			return string.Format(localizer["Resolution.Format"], Width, Height);
		}
	}
}
