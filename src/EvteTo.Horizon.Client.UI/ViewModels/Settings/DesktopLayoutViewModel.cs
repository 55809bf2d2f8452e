/*
 * Wraps one desktop layout choice, with a width and height that matter only for the custom layout,
 * and supplies its display text through ToString.
 */
namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
   using Microsoft.Extensions.Localization;
   using Prism.Mvvm;
   using EvteTo.Horizon.Client.Contracts;
   using EvteTo.Horizon.Client.Controls.Extensions;

   public class DesktopLayoutViewModel : BindableBase
   {
      private int width;
      private int height;
      private IStringLocalizer localizer;
      private DesktopLayout desktopLayout;

      public DesktopLayoutViewModel(DesktopLayout desktopLayout, IStringLocalizer localizer)
      {
         this.localizer = localizer;
         this.desktopLayout = desktopLayout;
      }

      public DesktopLayout DesktoLayout
      {
         get { return this.desktopLayout; }
      }

      /// <summary>
      /// Stays 0 unless set, which is what DesktopLayouts compares against for the non-custom
      /// entries.
      /// </summary>
      public int CustomWidth
      {
         get
         {
            return this.width;
         }

         set
         {
            // SetProperty raises a change notification only when the value differs.
            this.SetProperty(ref this.width, value);
         }
      }

      public int CustomHeight
      {
         get
         {
            return this.height;
         }

         set
         {
            this.SetProperty(ref this.height, value);
         }
      }

      public override string ToString()
      {
         // Custom entries show their size through the localized format string, width then height,
         // for example 1920 and 1080; other layouts use the localized display name.
         if (this.desktopLayout == DesktopLayout.CUSTOM)
         {
            return string.Format(this.localizer["Resolution.Format"], this.CustomWidth, this.CustomHeight);
         }

         return this.localizer.GetDisplayName(this.desktopLayout);
      }
   }
}
