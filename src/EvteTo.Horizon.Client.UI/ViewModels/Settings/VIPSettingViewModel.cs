/*
 * Backs the printer settings page: the redirection option and the list of local printers, both
 * read from and written to the printer service. The view model keeps its own observable copy of
 * the service's printer list. When the option is the custom local-only mode, property changes on
 * the printers in that copy write the whole list back to the service. The cached option field,
 * refreshed each time PrinterRedirOption is read, decides both whether printers are editable and
 * whether handlers are attached.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media;
using Microsoft.Extensions.Localization;
using Prism.Commands;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.UI.Properties;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
    public class VIPSettingViewModel : BindableBase
    {
        private IPrinterService printerService;
        private IStringLocalizer localizer;
        private IApplicationResources applicationResources;
        private PrinterRedirectionOption option;
        private ObservableCollection<IPrinterDeviceInfo> printerList;

        public string Title { get; } = Resources.Printer_Title;

        public Geometry Image
        {
            get { return applicationResources.Lookup<Geometry>("PrintersIcon/2px"); }
        }

        public PrinterRedirectionOption PrinterRedirOption
        {
            get
            {
                // Caching the option here sets the value that LocalPrinterList and
                // CollectionChanged later compare against.
                this.option = this.printerService.PrinterRedirOption;
                return this.option;
            }
            set
            {
                this.printerService.PrinterRedirOption = value;
                RaisePropertyChanged(nameof(PrinterRedirOption));
                // LocalPrinterList is raised so the binding re-reads the printers and their
                // enabled state.
                RaisePropertyChanged(nameof(LocalPrinterList));
            }
        }

        public ObservableCollection<IPrinterDeviceInfo> LocalPrinterList
        {
            get
            {
                // Clear tells no old items (Reset): the handlers on them are taken off here.
                foreach (PrinterDeviceInfo printer in this.printerList)
                {
                    printer.PropertyChanged -= ChildOnPropertyChanged;
                }
                this.printerList.Clear();
                foreach (var printer in this.printerService.PrinterList)
                {
                    // Printers are editable only in the custom local-only mode; every other option
                    // disables them.
                    printer.IsEnabled = this.option == PrinterRedirectionOption.CustomPrintersLocalOnly;
                    // Each Add raises CollectionChanged, which attaches the property handler when
                    // the option is custom local-only.
                    this.printerList.Add(printer);
                }
                return this.printerList;
            }
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Outside the custom local-only mode, no handlers are attached or removed.
            if (this.option != PrinterRedirectionOption.CustomPrintersLocalOnly)
            {
                return;
            }

            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    ((PrinterDeviceInfo)newItem).PropertyChanged += ChildOnPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    ((PrinterDeviceInfo)oldItem).PropertyChanged -= ChildOnPropertyChanged;
                }
            }
        }

        private void ChildOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on one printer sends the whole list back to the service.
            this.printerService.PrinterList = printerList;
        }

        public VIPSettingViewModel(IApplicationResources applicationResources,
                                   IStringLocalizer localizer,
                                   IPrinterService printerService)
        {
            this.applicationResources = applicationResources;
            this.localizer = localizer;
            this.printerService = printerService;

            this.printerList = new ObservableCollection<IPrinterDeviceInfo>();
            foreach (var printer in this.printerService.PrinterList)
            {
                this.printerList.Add(printer);
            }

            // Subscribed after the initial fill, so printers added here get no property handler
            // until LocalPrinterList refills the list.
            this.printerList.CollectionChanged += CollectionChanged;
        }
    }
}
