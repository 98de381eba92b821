/*
 * The page plots a device's stored history readings as a zoomable area chart and shows a text
 * estimate of the time remaining. When it appears, it shows a progress dialog while it waits for
 * any pending history read on the shared BLE service. It then draws either the percent chart or
 * the kilogram chart, depending on the device's selected unit, formats the prediction text and
 * sets isVisible. The page is its own binding context, so PredictedGasDate and isVisible reach the
 * XAML only through the explicit OnPropertyChanged calls. Both charts read the same
 * DisplayHistoryData collection and plot CurrentDateTime against the Percent field.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using GarviVel.Model;
using GarviVel.Helper;
using System.Threading.Tasks;
using System.Text;
using Acr.UserDialogs;
using System.Linq;
using Plugin.Multilingual;
using Plugin.BLE;
using Syncfusion.SfChart.XForms;

namespace GarviVel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionGraphPage : ContentPage
    {
        /// <summary>
        /// The device whose history, selected unit and prediction cycles the page draws; it is
        /// passed in through the constructor.
        /// </summary>
        public BleDevice BleDevice { get; set; }
        public ObservableCollection<GarviVel.Model.HistoryItem> Data { get; set; }
        public string PredictedGasDate { get; set; }
        public ICommand BackButtonCommand { get; set; }

        /// <summary>
        /// This is a plain auto-property, so the XAML sees it become true only through the
        /// OnPropertyChanged call that follows a successful draw.
        /// </summary>
        public bool isVisible { get; set; }

        public ConsumptionGraphPage(BleDevice bleDevice)
        {
            InitializeComponent();
            
            Data = new ObservableCollection<GarviVel.Model.HistoryItem>();
            BleDevice = bleDevice;
            BackButtonCommand = new Command(BackButton);
            // Binding to the page itself lets the XAML reach BackButtonCommand, PredictedGasDate
            // and isVisible directly.
            this.BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ProgressDialogConfig configuration = new ProgressDialogConfig()
            {
                Title = App.GetAppResources("AcquiringData"),
                IsDeterministic = false
            };

            // The using block disposes the dialog as soon as the wait ends, so the dialog is gone
            // before drawing starts.
            using (IProgressDialog progress = App.UserDialog.Progress(configuration))
            {
                progress.Show();
                // The wait runs on a background task, so the UI thread stays free while the
                // history read finishes.
                await IsCompletedHistoryreading();
            }

            // Any exception from drawing or formatting is caught and ignored; in that case
            // isVisible stays false and no change is raised.
            try
            {
                // Any unit other than Percent gets the kilogram chart.
                if (BleDevice.SelectedUnit == Unit.Percent)
                {                   
                    DrawGraphPercent();                 
                }
                else
                {              
                    DrawGraphKilogram();              
                }

                DisplayPredictionTime();

                isVisible = true;
                OnPropertyChanged("isVisible");
            }
            catch { }
        }

        private async void BackButton()
        {
            await Navigation.PopAsync();
        }


        /// <summary>
        /// The returned task blocks a thread-pool thread only while the service's history task
        /// reports WaitingForActivation, the status an unfinished async-method task keeps. If that
        /// task is null or has any other status, it completes at once.
        /// </summary>
        private Task IsCompletedHistoryreading()
        {
            return Task.Run(() =>
            {
                if (App.BLEService.readHistoryDataTask != null && App.BLEService.readHistoryDataTask.Status == TaskStatus.WaitingForActivation)
                {
                    App.BLEService.readHistoryDataTask.Wait();
                }
            });
        }

        /// <summary>
        /// Adds a tooltip behaviour, the area series, zoom and pan, and both axes to the chart
        /// element declared in the XAML.
        /// </summary>
        private void DrawGraphPercent()
        {
            ChartDataMarker chartDataMarker = new ChartDataMarker
            {
                ShowMarker = true,
                MarkerColor = Color.FromRgb(102, 152, 0),
                MarkerType = DataMarkerType.Ellipse,
                ShowLabel = false
            };

            //ToolTips
            var behavior = new ChartTooltipBehavior()
            {
                BackgroundColor = Color.FromHex("f4f4f4"),
                BorderWidth = 3,
                BorderColor = Color.FromRgb(102, 152, 0),
                TextColor = Color.FromRgb(102, 152, 0),
                Margin = new Thickness(5, 5, 5, 5),
                Duration = 10,
                FontSize = 18,
                FontFamily = "Times New Roman",
            };
            chart.ChartBehaviors.Add(behavior);

            // Each tooltip has two rows: the reading followed by "%", and under it the reading's
            // time, for example "05 Mar 14:30".
            DataTemplate content = new DataTemplate(() =>
            {
                StackLayout tooltipTemplate = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                };

                StackLayout InnerTooltipTemplate = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0

                };
                Label valueLabel = new Label();
                valueLabel.SetBinding(Label.TextProperty, new Binding("Percent"));
                InnerTooltipTemplate.Children.Add(valueLabel);
                InnerTooltipTemplate.Children.Add(new Label { Text = "%" });

                StackLayout innerStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };
                Label dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, new Binding("CurrentDateTime", stringFormat: "{0:dd MMM H:mm}"));
                innerStack.Children.Add(dateLabel);
                tooltipTemplate.Children.Add(InnerTooltipTemplate);
                tooltipTemplate.Children.Add(innerStack);
                return tooltipTemplate;
            });

            // The series plots each HistoryItem's CurrentDateTime on the x axis against its
            // Percent value on the y axis, reading directly from the device's collection.
            var areaSeries = new AreaSeries()
            {
                ItemsSource = this.BleDevice.DisplayHistoryData,
                XBindingPath = "CurrentDateTime",
                YBindingPath = "Percent",
                Color = Color.FromRgba(102, 152, 0, 40),
                Opacity = 20,
                StrokeColor = Color.FromRgb(102, 152, 0),
                StrokeWidth = 3,
                DataMarker = chartDataMarker,
                EnableAnimation = true,
                EnableTooltip = true,
                TooltipTemplate = content,
            };
            this.chart.Series.Add(areaSeries);

            // Zoom
            var zoomPanBehavior = new ChartZoomPanBehavior();
            chart.ChartBehaviors.Add(zoomPanBehavior);

            // Axe Y - secondary
            NumericalAxis axisY = new NumericalAxis()
            {
                RangePadding = NumericalPadding.Additional,
                LabelStyle = { LabelFormat = "#.#'%'" }
            };
            // With no readings, the minimum and maximum stay unset, so the chart picks its own
            // range and Max never runs on an empty collection.
            if (BleDevice.DisplayHistoryData.Count > 0)
            {
                // The axis is pinned to start at zero.
                axisY.Minimum = 0;
                // The top of the axis is the highest reading plus 5 points, capped at 105. For
                // example, 92 gives 97, and 103 gives 105.
                if (BleDevice.DisplayHistoryData.Max(h => h.Percent) + 5 > 105)
                {
                    axisY.Maximum = 105;
                }
                else
                {
                    axisY.Maximum = BleDevice.DisplayHistoryData.Max(h => h.Percent) + 5;
                }
            }
            this.chart.SecondaryAxis = axisY;

            // Axe X - primary
            DateTimeAxis axisX = new DateTimeAxis
            {
                IntervalType = DateTimeIntervalType.Auto,
                PlotOffset = 5,
            };

            // The span is measured from the first item to the last item. If it is more than 7
            // days, the axis shows a 7-day window that the user scrolls through; a 10-day history,
            // for example, shows 7 days at a time.
            if (BleDevice.DisplayHistoryData.Count > 0)
            {
                if ((this.BleDevice.DisplayHistoryData.Last().CurrentDateTime - this.BleDevice.DisplayHistoryData[0].CurrentDateTime).TotalDays > 7)
                {
                    axisX.AutoScrollingDelta = 7;
                    axisX.AutoScrollingDeltaType = DateTimeDeltaType.Days;
                }
            }
            // Axis labels use the same day, month and hour format as the tooltip date.
            axisX.LabelStyle.LabelFormat = "dd MMM H:mm";
            this.chart.PrimaryAxis = axisX;
        }

        /// <summary>
        /// Builds the same chart as the percent version, except that the suffix is "kg" and the y
        /// axis has no fixed minimum or maximum.
        /// </summary>
        private void DrawGraphKilogram()
        {
            ChartDataMarker chartDataMarker = new ChartDataMarker
            {
                ShowMarker = true,
                MarkerColor = Color.FromRgb(102, 152, 0),
                MarkerType = DataMarkerType.Ellipse,
                ShowLabel = false
            };
  
            //ToolTips
            var behavior = new ChartTooltipBehavior()
            {
                BackgroundColor = Color.FromHex("f4f4f4"),
                BorderWidth = 3,
                BorderColor = Color.FromRgb(102, 152, 0),
                TextColor = Color.FromRgb(102, 152, 0),
                Margin = new Thickness(5, 5, 5, 5),
                Duration = 10,
                FontSize = 18,
                FontFamily = "Times New Roman",
            };
            chart.ChartBehaviors.Add(behavior);

            // Same two-row layout as the percent tooltip, with "kg" after the bound Percent value.
            DataTemplate tooltip = new DataTemplate(() =>
            {
                StackLayout tooltipTemplate = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,

                };

                StackLayout InnerTooltipTemplate = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0

                };
                Label valueLabel = new Label();
                valueLabel.SetBinding(Label.TextProperty, new Binding("Percent"));
                InnerTooltipTemplate.Children.Add(valueLabel);
                InnerTooltipTemplate.Children.Add(new Label { Text = "kg" });

                StackLayout innerStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal
                };
                Label dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, new Binding("CurrentDateTime", stringFormat: "{0:dd MMM H:mm}"));
                innerStack.Children.Add(dateLabel);
                tooltipTemplate.Children.Add(InnerTooltipTemplate);
                tooltipTemplate.Children.Add(innerStack);
                return tooltipTemplate;

            });

            // The y values are bound to the Percent field, as in the percent chart.
            var areaSeries = new AreaSeries()
            {              
                ItemsSource = this.BleDevice.DisplayHistoryData,
                XBindingPath = "CurrentDateTime",
                YBindingPath = "Percent",
                Color = Color.FromRgba(102, 152, 0, 40),
                Opacity = 20,
                StrokeColor = Color.FromRgb(102, 152, 0),
                StrokeWidth = 3,
                DataMarker = chartDataMarker,
                EnableAnimation = true,
                EnableTooltip = true,
                TooltipTemplate = tooltip,
            };
            this.chart.Series.Add(areaSeries);

            ChartZoomPanBehavior zoomPanBehavior = new ChartZoomPanBehavior();
            chart.ChartBehaviors.Add(zoomPanBehavior);


            // Axe Y - secondary
            NumericalAxis axisY = new NumericalAxis()
            {
                RangePadding = NumericalPadding.Additional,
                LabelStyle = { LabelFormat = "#.#kg" }
            };
            // No Minimum or Maximum is set, so the y range follows the data plus the additional
            // padding.
            this.chart.SecondaryAxis = axisY;

            // Axe X - primary
            DateTimeAxis axisX = new DateTimeAxis
            {
                IntervalType = DateTimeIntervalType.Auto,
                PlotOffset = 5,
            };
            // Same 7-day scrolling window rule as the percent chart, measured from the first item
            // to the last item.
            if (BleDevice.DisplayHistoryData.Count > 0)
            {
                if ((this.BleDevice.DisplayHistoryData.Last().CurrentDateTime - this.BleDevice.DisplayHistoryData[0].CurrentDateTime).TotalDays > 7)
                {
                    axisX.AutoScrollingDelta = 7;
                    axisX.AutoScrollingDeltaType = DateTimeDeltaType.Days;
                }
            }
            axisX.LabelStyle.LabelFormat = "dd MMM H:mm";
            this.chart.PrimaryAxis = axisX;
        }


        /// <summary>
        /// Turns PredictionCycles into months, days and hours text, and shows "- - -" when the
        /// count is zero. Minutes left over below a whole hour are dropped.
        /// </summary>
        private void DisplayPredictionTime()
        {
            StringBuilder duration = new StringBuilder();

            if (this.BleDevice.PredictionCycles == 0)
            {
                this.PredictedGasDate = "- - -";
            }
            else
            {
                // Each prediction cycle counts as 15 minutes, and the steps below take 30 days as a
                // month. For example, 5000 cycles give 75000 minutes, which is 1 month (43200),
                // then 22 days (31680), then 2 hours (120), leaving 0.
                long totalMinutes = this.BleDevice.PredictionCycles * 15;

                long months = totalMinutes / (24 * 30 * 60);
                long days = (totalMinutes - (months * 30 * 24 * 60)) / (24 * 60);
                long hours = (totalMinutes - (months * 30 * 24 * 60) - (days * 24 * 60)) / 60;

                // Any part that is zero is left out, and singular or plural labels depend on the
                // count. The day and hour parts begin with a space, so the text starts with a
                // space when months is 0. For example, 100 cycles give 1500 minutes, which becomes
                // " 1 d. 1 h.". Fewer than 4 cycles (under 60 minutes) give an empty string.
                if (months == 1)
                {
                    duration.Append("1 ");
                    duration.Append("mo.");
                }
                else if (months > 1)
                {
                    duration.AppendFormat("{0} ", months);
                    duration.Append("mos.");

                }
                if (days == 1)
                {
                    duration.Append(" 1 ");
                    duration.Append("d.");

                }
                else if (days > 1)
                {
                    duration.AppendFormat(" {0} ", days);
                    duration.Append("dys.");
                }
                if (hours == 1)
                {
                    duration.Append(" 1 ");
                    duration.Append("h.");
                }
                else if (hours > 1)
                {
                    duration.AppendFormat(" {0} ", hours);
                    duration.Append("hrs.");
                }

                this.PredictedGasDate = duration.ToString();
            }

            // The change is raised in both branches, so the binding always picks up the new text.
            OnPropertyChanged("PredictedGasDate");
        }

        /// <summary>
        /// LastSeen is always stamped on the passed device, but the device is written to SQLite
        /// only when FromSqliteOldNew is nonzero. So the in-memory value can change even when
        /// nothing is saved.
        /// </summary>
        public async Task UpdateBleDeviceInSqlBase(BleDevice device)
        {
            device.LastSeen = DateTime.Now;

            if (device.FromSqliteOldNew != 0)
            {
                // Creating the table first makes sure the table exists before the update runs.
                await App.SqLiteBase.CreateTableAsync<BleDevice>();

                await App.SqLiteBase.UpdateAsync(device);
                // The shared App.SqLiteBase connection is closed after each save.
                await App.SqLiteBase.CloseAsync();
            }
        }
    }
}
