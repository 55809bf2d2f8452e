/*
 * Holds the list of desktop layout choices and maps between it and the stored session preference,
 * with a group policy layout taking precedence. The list is built once into a static field on
 * first construction and is shared by every later instance. Reading the preferred layout picks the
 * list entry matching layout, width and height. Writing it saves those three values and then
 * publishes a DesktopLayoutChangedEvent for the entitlement through ApplyDisplaySetting.
 */
namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
   using System.Collections.Generic;
   using System.Linq;
   using Microsoft.Extensions.Localization;
   using Prism.Events;
   using EvteTo.Horizon.Client.Contracts;
   using EvteTo.Horizon.Client.Contracts.Preferences;
   using EvteTo.Horizon.Client.Events;

   public class DesktopLayouts
   {
      /// <summary>
      /// Static, so it keeps the localizer passed to whichever instance created it first.
      /// </summary>
      private static List<DesktopLayoutViewModel> fullDesktopLayouts;
      private IStringLocalizer localizer;
      private IEventAggregator eventAggregator;
      private IEntitlement entitlement;
      private ISessionPreference desktopPreference;
      private IGroupPolicies groupPolicies;

      public List<DesktopLayoutViewModel> FullDesktopLayouts
      {
         get { return fullDesktopLayouts; }
      }

      public List<DesktopLayoutViewModel> CustomDesktopLayouts
      {
         // Returns a new list of the 15 custom-size entries on each read.
         get { return fullDesktopLayouts.FindAll(d => d.DesktoLayout == DesktopLayout.CUSTOM); }
      }

      public DesktopLayoutViewModel PreferredDesktopLayoutViewModel
      {
         get
         {
            // Under a policy layout the size is taken as 0x0, which matches the fixed entries.
            DesktopLayout layout = this.groupPolicies.DesktopLayout ?? this.desktopPreference.DesktopLayout;
            int width = this.groupPolicies.DesktopLayout == null ? this.desktopPreference.CustomWidth : 0;
            int height = this.groupPolicies.DesktopLayout == null ? this.desktopPreference.CustomHeight : 0;

            // All three values must match. Example: CUSTOM 1920x1080 finds its entry, while CUSTOM
            // 1000x700, or a CUSTOM policy looking for 0x0, finds none and falls back to the first
            // entry, WINDOW_SMALL. A non-custom layout matches only when the stored width and
            // height are 0.
            return fullDesktopLayouts.FirstOrDefault(
                d => (d.DesktoLayout == layout) && (d.CustomWidth == width) && (d.CustomHeight == height)) ?? fullDesktopLayouts.First();
         }

         set
         {
            // Ignored when a policy fixes the layout or the value is null; nothing is saved or
            // published then.
            if (this.groupPolicies.DesktopLayout == null && value != null)
            {
               this.desktopPreference.DesktopLayout = value.DesktoLayout;
               this.desktopPreference.CustomHeight = value.CustomHeight;
               this.desktopPreference.CustomWidth = value.CustomWidth;

               // Publishes only after all three values are saved, since ApplyDisplaySetting reads
               // them back through the getter.
               this.ApplyDisplaySetting();
            }
         }
      }

      public DesktopLayouts(IStringLocalizer localizer, IEventAggregator eventAggregator, IEntitlement entitlement, IGroupPolicies groupPolicies, ISessionPreference desktopPreference)
      {
         this.localizer = localizer;
         this.eventAggregator = eventAggregator;
         this.entitlement = entitlement;
         this.groupPolicies = groupPolicies;
         this.desktopPreference = desktopPreference;
         this.CreateAllDesktopLayouts();
      }

      public void ApplyDisplaySetting()
      {
         // Reads the resolved layout, so the event carries the policy layout or the matched list
         // entry, not necessarily the value last written.
         DesktopLayoutViewModel viewModel = this.PreferredDesktopLayoutViewModel;
         this.eventAggregator.GetEvent<DesktopLayoutChangedEvent>().Publish(
            new DesktopLayoutChangedEventArgs()
            {
               Entitlement = this.entitlement,
               DesktopLayout = viewModel.DesktoLayout,
               CustomHeight = viewModel.CustomHeight,
               CustomWidth = viewModel.CustomWidth,
            });
      }

      private void CreateAllDesktopLayouts()
      {
         // Only the first instance fills the list; later calls leave it unchanged.
         if (DesktopLayouts.fullDesktopLayouts == null)
         {
            // Four fixed layouts with a 0x0 size come first, followed by the custom sizes; the
            // first entry is the fallback used by PreferredDesktopLayoutViewModel.
            DesktopLayouts.fullDesktopLayouts = new List<DesktopLayoutViewModel>()
            {
               new DesktopLayoutViewModel(DesktopLayout.WINDOW_SMALL, this.localizer),
               new DesktopLayoutViewModel(DesktopLayout.WINDOW_LARGE, this.localizer),
               new DesktopLayoutViewModel(DesktopLayout.FULLSCREEN, this.localizer),
               new DesktopLayoutViewModel(DesktopLayout.ALL_MONITORS, this.localizer),
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 640, CustomHeight = 480 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 800, CustomHeight = 600 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 1024, CustomHeight = 768 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 1280, CustomHeight = 720 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 1280, CustomHeight = 800 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 1280, CustomHeight = 1024 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 1600, CustomHeight = 900 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 1600, CustomHeight = 1200 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 1920, CustomHeight = 1080 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 1920, CustomHeight = 1200 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 2048, CustomHeight = 1536 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 2560, CustomHeight = 1080 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 2560, CustomHeight = 1440 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 3840, CustomHeight = 2160 },
               new DesktopLayoutViewModel(DesktopLayout.CUSTOM, this.localizer) { CustomWidth = 7680, CustomHeight = 4320 },
            };
         }
      }
   }
}
