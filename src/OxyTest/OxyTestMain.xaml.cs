/*
 * Drives the main window of a WPF log viewer. OxyData finds devices by sending UDP discovery
 * packets and listing the replies, reads device type and serial texts over HTTP, and downloads or
 * opens two binary logs: an operating log of measurements and a sequence log of events. Both logs
 * store 32-byte records from offset 4091 as a ring, which CreateLogData and CreateSLogData read
 * oldest-first into Log and sLog. FillGraph builds the OxyPlot model from them, and UpdateGraph
 * picks what to show from the checkbox properties, while the slider properties and the time axis
 * keep each other in step. CSV, raw-log and HTML-with-PNG exports read the same state, and the
 * window class only hosts the model and routes row double-clicks to switchToGraph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.IO;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot;
using System.Collections.ObjectModel;
using System.Threading;
using System.Net;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using OxyPlot.Annotations;
using System.Diagnostics;
using SYDERA;
namespace OxyTest
{
    /// <summary>
    /// Holds all state the window binds to and raises PropertyChanged by property name, so renaming
    /// a property means updating its string at every call. FillGraph adds four axes, and every
    /// other member reaches them by position: 0 is time, 1 the left value axis, 2 the right
    /// pressure axis and 3 the outer left frequency axis. Reordering them breaks PlotMargin, the
    /// sliders and UpdateGraph.
    /// </summary>
    public class OxyData : INotifyPropertyChanged
    {
        /// <summary>
        /// A half-second timer. OnTimedEvent resets lastindex to -1 and switches the timer off, so
        /// each start gives one tick.
        /// </summary>
        System.Timers.Timer aTimer;
        /// <summary>
        /// Sends the discovery packets, once at start-up and then every five seconds; its receive
        /// call hands incoming datagrams to recv.
        /// </summary>
        SyderaDiscovery discovery;
        
        /// <summary>
        /// Replaced on each FillGraph call. Dtimer_Tick stops it after one tick and _plot_Updating
        /// starts it again, so PlotMargin and PlotWidth are republished 100 ms after each plot
        /// update.
        /// </summary>
        DispatcherTimer dtimer;
        /// <summary>
        /// Repeats the discovery packet every five seconds on the UI thread for as long as the
        /// model lives.
        /// </summary>
        private DispatcherTimer discoveryTimer;

        private bool _isSmart;

        /// <summary>
        /// Selects the record layout readLogEntry expects, a third pressure value in place of
        /// operating hours, and the column sets of the CSV and the report. The setter also raises
        /// IsPress3Visible so the third-pressure checkbox follows.
        /// </summary>
        public bool IsSMART
        {
            get { return _isSmart; }
            set
            {
                _isSmart = value;
                OnPropertyChanged("IsPress3Visible");
            }
        }

        private string[] pumps = { " TV350i", " TV350s", " TV350X", " TV80i ", " TV80s ", " TV80X ", " TD400 " };

        private string[] convs = { " TW220 ", " TW400 ", " TW250 ", " TW70  ", " TW300 ", " SL80  ", " SL300 " };

        /// <summary>
        /// Read only through getPumpText; index 7 is the fallback for any code not matched there.
        /// </summary>
        public static String[] PumpTypeNames =
           { "TURBOVAC 350/450 i   ",
           "TURBOVAC 350/450 i(S)","TURBOVAC 350/450 iX  ",
           "TURBOVAC 90/250 i    ","TURBOVAC 90/250 i(S) ","TURBOVAC 90/250 iX   ",
           "TURBOVAC SL 80       ",
           "Unknown Type         "};


        /// <summary>
        /// Read only through getConvText, which maps codes 0 to 6 to the same index and anything
        /// else to index 7.
        /// </summary>
        public static String[] ConverterTypeNames =
            {"TURBOVAC i/iX CL","TURBOVAC i/iX WR","TURBOVAC i/iX M",
            "TURBOVAC TW70 H","TURBOVAC TW300 H","TURBOVAC SL 80","TURBOVAC SL 300","Unknown Type"
            };

       /// <summary>
       /// Maps a pump type code to a display name by shifting the code into the table: 181 gives
       /// index 1, 191 gives 191 − 187 = 4, 136 gives 136 − 130 = 6, and any other code gives the
       /// fallback at index 7. getParChanges uses it to describe pump type changes.
       /// </summary>
       public static string getPumpText(UInt16 usVal)
        {
            switch (usVal)
            {
                case 180:
                case 181:
                case 182:
                    return PumpTypeNames[usVal - 180];
                case 190:
                case 191:
                case 192:
                    return PumpTypeNames[usVal - 187];
                case 136:
                    return PumpTypeNames[usVal-130];
                default:
                    return PumpTypeNames[7];

            }
        }

        /// <summary>
        /// Code 4 returns ConverterTypeNames[4]; code 12 falls to the default and returns index 7.
        /// getParChanges uses it to describe converter type changes.
        /// </summary>
        public static string getConvText(UInt16 usVal)
        {
            switch(usVal)
            {
                case 0: 
                case 1: 
                case 2: 
                case 3:
                case 4:
                case 5:
                case 6:
                        return ConverterTypeNames[usVal];       
                   
                default: return ConverterTypeNames[7];    
            }
        }

        /// <summary>
        /// Backing fields for IPText, PumpText, ConvText and DownloadText; the starting texts are
        /// what the window shows before any connection or load.
        /// </summary>
        public string _ipText = "Not connected";
        public string _pumpText = "Pump Type: -";
        public string _convText = "Converter Type: -";
        public string _downloadText = "";
        /// <summary>
        /// Kept in a field so recv can pass the same delegate to BeginReceive each time it re-arms
        /// the socket.
        /// </summary>
        System.AsyncCallback receiveCallback;

        private bool _v1000;

        /// <summary>
        /// Creates every collection before anything can bind to it, then loads the saved device
        /// list and wires the workers and timers. Discovery starts last: the receive is set up
        /// before the first packet goes out, so a quick reply finds a receive already pending.
        /// </summary>
        public OxyData()
        {

            Log = new ObservableCollection<LogEntry>();
            sLog = new ObservableCollection<ELOG>();
            connectWorker = new BackgroundWorker();
            logWorker = new BackgroundWorker();

            ChartModel = new PlotModel();
            lb = new ObservableCollection<ListBoxItem>();
            freqp = new ObservableCollection<DataPoint>();
            voltp = new ObservableCollection<DataPoint>();
            currp = new ObservableCollection<DataPoint>();
            ctempp = new ObservableCollection<DataPoint>();
            btempp = new ObservableCollection<DataPoint>();
            press1p = new ObservableCollection<DataPoint>();
            press2p = new ObservableCollection<DataPoint>();
            press3p = new ObservableCollection<DataPoint>();
            timePoints = new ObservableCollection<ComboBoxItem>();
            dryFreqp = new ObservableCollection<DataPoint>();
            dryCurrentp = new ObservableCollection<DataPoint>();
            dryPowerp = new ObservableCollection<DataPoint>();
            dryTempp = new ObservableCollection<DataPoint>();
            ruFreqp = new ObservableCollection<DataPoint>();
            ruCurrentp = new ObservableCollection<DataPoint>();
            ruPowerp = new ObservableCollection<DataPoint>();
            ruTempp = new ObservableCollection<DataPoint>();
            combinedPowerp = new ObservableCollection<DataPoint>();
            // Clears the block flag 500 ms after an annotation click, which limits annotation text
            // toggles to one per half second.
            blockTimer = new System.Timers.Timer(500);
            blockTimer.Elapsed += BlockTimer_Elapsed;
            // Devices.txt, under the roaming application-data folder, holds one manually added
            // address per line; each line becomes a list item unchanged.
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                + "\\RenviVia\\DataViewer\\Devices.txt"))
            {
                string[] lines = File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                + "\\RenviVia\\DataViewer\\Devices.txt");

                foreach (string s in lines)
                {
                    lb.Add(new ListBoxItem() { Content = s } );
                }
                OnPropertyChanged("DeviceItems");
            }
            _plot.DefaultFont = "/DataViewer;component/#Asap";
            _plot.TitleFont = "/DataViewer;component/#Asap";
            
            webC = new WebClient();
            webC.Proxy = null;
            connectWorker.DoWork += ConnectWorker_DoWork;
            connectWorker.RunWorkerCompleted += ConnectWorker_RunWorkerCompleted;
            logWorker.DoWork += LogWorker_DoWork;
            logWorker.RunWorkerCompleted += LogWorker_RunWorkerCompleted;

            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += OnTimedEvent;
            aTimer.Interval = 500;
            // SoftwareVersion shows the ProductVersion recorded in the running assembly file.
            var aVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            SoftwareVersion = aVersion.ProductVersion;
            discovery = new SyderaDiscovery();
            receiveCallback = new AsyncCallback(recv);
            discovery.Receive(receiveCallback);

                    

            discovery.SendDiscoveryPacket();

            discoveryTimer = new DispatcherTimer();
            discoveryTimer.Interval = new TimeSpan(0, 0, 0, 5, 0);
            discoveryTimer.Tick += DiscoveryTimer_Tick;
            discoveryTimer.Start();
        }

        private void BlockTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            block = false;
            blockTimer.Stop();
        }

        /// <summary>
        /// Handles one discovery datagram. Only packets longer than five bytes whose byte 5 is 0x41
        /// are kept; they are parsed from offset 5 into a throwaway SyderaDiscovery, and a reply
        /// with a usable address and serial adds a list entry. BeginReceive is then called again
        /// with the same callback; without that last step only the first datagram would ever be
        /// handled.
        /// </summary>
        private void recv(IAsyncResult res)
        {

            UdpClient c = (UdpClient)res.AsyncState;
            // EndReceive overwrites ep with the sender's endpoint; the starting value only gives
            // the variable a type and is not used.
            var ep = (IPEndPoint)c.Client.LocalEndPoint;
            byte[] received = c.EndReceive(res, ref ep);
            if (received != null && received.Length > 5 && received[5] == 0x41)
            {
                SyderaDiscovery response = new SyderaDiscovery();
                bool valid;
                try
                {
                    response.parsePacket(received, 5);
                    // A reply counts only if its serial has at least seven chars with a non-zero
                    // seventh char, and its address has 4 or 16 bytes (the two lengths IPAddress
                    // accepts) with a non-zero first byte. Any exception while parsing also makes
                    // the reply invalid.
                    valid = response.ser != null && response.ser.Length > 6
                        && response.ip != null && (response.ip.Length == 4 || response.ip.Length == 16)
                        && response.ser[6] != 0 && response.ip[0] != 0;
                }
                catch (Exception)
                {
                    valid = false;
                }
                response.Close();
                if (valid)
                {
                    // lb is bound to a list control, so it is changed on the UI thread through the
                    // dispatcher; recv itself runs on a socket callback thread.
                    new Task(() =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The entry reads "*", then the address, a space and the serial cut at
                            // its first NUL. The leading "*" marks a discovered device, which
                            // Connect strips and RemoveDevice leaves out of Devices.txt.
                            updateDevices("*"+new IPAddress(response.ip).ToString() + " " + new String(response.ser).Split('\0')[0]);
                        }));

                    }).Start();

                }
            }
            c.BeginReceive(receiveCallback, c);
        }

        /// <summary>
        /// Adds a discovered entry only if no item has the same text, so the replies that come
        /// every five seconds do not grow the list. An address already added by hand still appears
        /// a second time in its "*" form, since the texts differ.
        /// </summary>
        private void updateDevices(String desc)
        {
            foreach(ListBoxItem i in lb)
            {
                if(i.Content.ToString()==desc)
                    return;
            }
            lb.Add(new ListBoxItem() { Name = "newDev", Content = desc });
            OnPropertyChanged("DeviceItems");
        }

        public String _context { get; set; }
        private ComboBoxItem _currentTime;
        /// <summary>
        /// Picking a span in the time combo sets MaximumRange of the time axis, which is the widest
        /// window the user can zoom out to. The sliders then move so the window fits: sliderLow
        /// stays and sliderHigh extends, or, when that would pass the end of the data, the window
        /// is pinned to the end.
        /// </summary>
        public ComboBoxItem CurrentTimeItem
        {
            get
            {
                return _currentTime;
            }
            set
            {
                _currentTime = value;
                
                if(_currentTime != null)
                {
                    // DateTimeAxis values count days, so each span is written in days; an unknown
                    // text leaves MaximumRange unchanged.
                    switch (_currentTime.Content.ToString())
                    {
                        case "1 Year":
                            _plot.Axes[0].MaximumRange = 365; break;
                        case "6 Months":
                            _plot.Axes[0].MaximumRange = 183; break;
                        case "1 Month":
                            _plot.Axes[0].MaximumRange = 31; break;
                        case "1 Week":
                            _plot.Axes[0].MaximumRange = 7; break;
                        case "1 Day":
                            _plot.Axes[0].MaximumRange = 1; break;
                        case "12 Hours":
                            _plot.Axes[0].MaximumRange = 0.5; break;
                        case "1 Hour":
                            // One hour is 1/24 of a day.
                            _plot.Axes[0].MaximumRange = 0.041666666666666664; break;
                    }
                    _plot.InvalidatePlot(true);

                    // Example with a one-day span: AbsoluteMaximum 500 and sliderLow 499.5 give
                    // 500.5, which is not below 500, so sliderHigh becomes 500 and sliderLow
                    // becomes 499. With sliderLow at 400 instead, sliderHigh becomes 401.
                    if (_sliderLow + _plot.Axes[0].MaximumRange < _plot.Axes[0].AbsoluteMaximum)
                    {
                        sliderHigh = _sliderLow + _plot.Axes[0].MaximumRange;
                    }
                    else
                    {
                        sliderHigh = _plot.Axes[0].AbsoluteMaximum;
                        sliderLow = _plot.Axes[0].AbsoluteMaximum - _plot.Axes[0].MaximumRange;
                    }
                }               
            }
        }
        /// <summary>
        /// fnSetTimeCombo fills this with the spans shorter than the loaded data; ClearData empties
        /// it.
        /// </summary>
        private ObservableCollection<ComboBoxItem> timePoints;

        public ObservableCollection<ComboBoxItem> TimeComboItems
        {
            get
            {
                return timePoints;
            }

            private set
            {

            }
        }

        private double _sliderMax;
        private double _sliderMin;
        
        /// <summary>
        /// Selects the two-drive record layout and series. The setter raises the two
        /// checkbox-visibility properties, which are opposites, so only one checkbox set shows at a
        /// time.
        /// </summary>
        public bool IsV1000
        {
            get
            {
                return _v1000;
            }
            set
            {
                _v1000 = value;
                OnPropertyChanged("CheckVisible");
                OnPropertyChanged("V1000CheckVisible");
            }
        }

        /// <summary>
        /// Visible only for the two-drive layout; CheckVisible below is its opposite.
        /// </summary>
        public Visibility V1000CheckVisible
        {
            get
            {
                if(IsV1000)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility CheckVisible
        {
            get
            {
                if (!IsV1000)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only while the model has no axes, that is before any log has been plotted or
        /// after ClearData; IsSliderVisible is its opposite.
        /// </summary>
        public Visibility IsChartVisible
        {
            
            get
            {
                if(_plot.Axes.Count>0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }   
        }

        public Visibility IsSliderVisible
        {

            get
            {
                // Reading IsSliderVisible also tells the view to re-read IsChartVisible, so
                // raising the slider property alone refreshes both.
                OnPropertyChanged("IsChartVisible");
                if (_plot.Axes.Count > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Bounds of the slider track; the slider setters widen them when a value falls outside.
        /// </summary>
        public double sliderMax {
            get {
                return _sliderMax;
            }
            set
            {
                _sliderMax = value;
                OnPropertyChanged("sliderMax");
            }
        }
        public double sliderMin {
            get {
                return _sliderMin;
            }
            set
            {
                _sliderMin = value;
                OnPropertyChanged("sliderMin");
            }
        }
        private double _sliderHigh;

        /// <summary>
        /// While this is true, OxyData_AxisChanged ignores axis changes. The slider setters set it
        /// around their own axis edits. It starts true, so axis events before the first slider edit
        /// are ignored.
        /// </summary>
        bool blockUpdate = true;

        bool blockCtrl = false;
        private double _sliderLow;
        private int _slogSelIndex;
        private int _clogSelIndex;
        public string _devIP;

        /// <summary>
        /// getParChanges indexes this with the control-hierarchy byte of an event record; only
        /// values 0 to 2 have names here.
        /// </summary>
        private String[] cHiera = { "Display", "X1-Remote", "ETH-Remote" };

        /// <summary>
        /// Gives the left and right space the plot reserves for visible axes and the legend, so a
        /// bound control can line up with the plot area. Left adds the widths of axes 1 and 3, and
        /// right adds axis 2 and the legend. With no axes, both sides are zero.
        /// </summary>
        public Thickness PlotMargin {
            get
            {
                double left = 0;
                double right = 0;
                if (_plot.Axes.Count > 0)
                {
                    if (_plot.Axes[1].IsAxisVisible)
                    {
                        left += _plot.Axes[1].DesiredSize.Width;
                    }
                    if (_plot.Axes[3].IsAxisVisible)
                    {
                        left += _plot.Axes[3].DesiredSize.Width;
                    }
                    if (_plot.Axes[2].IsAxisVisible)
                    {
                        right += _plot.Axes[2].DesiredSize.Width;
                    }
                    if(_plot.IsLegendVisible)
                    {
                        right += _plot.LegendArea.Width;
                    }
                }
                return new Thickness(left, 0, right, 0);

            }
        }

        /// <summary>
        /// Width of the plot area as measured at the last layout; Dtimer_Tick republishes it
        /// together with PlotMargin.
        /// </summary>
        public double PlotWidth
        {
            get
            {
                return _plot.PlotArea.Width;
            }
        }


        /// <summary>
        /// Texts behind LowerValue and UpperValue, formatted as dd.MM.yyyy HH:mm:ss and refreshed
        /// by the slider setters.
        /// </summary>
        private String uVal = "";
        private String lVal = "";
        private object lastsender;
        /// <summary>
        /// True while OxyData_AxisChanged pushes an axis change to the sliders, so a slider setter
        /// reached in that time leaves the axis alone instead of resetting it.
        /// </summary>
        private bool byAxis;
        private double lastindex = -1;

        /// <summary>
        /// Moves the right end of the view window, and a value left of sliderLow is ignored. Unless
        /// the change came from the axis, the setter resets the time axis and sets its Maximum with
        /// blockUpdate on. That keeps the resulting AxisChanged event from feeding back into the
        /// sliders.
        /// </summary>
        public double sliderHigh
        {
            get
            {
                
                return _sliderHigh;
            }
            set
            {
                if (value < sliderLow)
                    return;
                if (!byAxis)
                {
                    if (_plot.Axes.Count > 0)
                    {
                        blockUpdate = true;
                        // Reset drops any pan or zoom, so the new Maximum decides the visible end.
                        _plot.Axes[0].Reset();
                        _plot.Axes[0].Maximum = value;
                        _plot.InvalidatePlot(true);
                        OnPropertyChanged("ChartModel");
                        blockUpdate = false;
                    }
                }

                // A value past the end of the track widens the track instead of being clamped.
                if (value > sliderMax)
                {
                    
                    sliderMax = value;
                    _sliderHigh = _sliderMax;
                }
                else
                    _sliderHigh = value;
                if (_plot.Axes.Count > 0)
                {
                    // Keeps the window no wider than MaximumRange by dragging sliderLow along.
                    // With a one-day range, sliderLow 100 and a new value 102.5, sliderLow becomes
                    // 101.5.
                    if (value - sliderLow > _plot.Axes[0].MaximumRange)
                    {
                        sliderLow = value - _plot.Axes[0].MaximumRange;
                    }
                }
                uVal = DateTimeAxis.ToDateTime(value).ToString("dd.MM.yyyy HH:mm:ss");
                OnPropertyChanged("UpperValue");
                OnPropertyChanged("sliderHigh");
                
            }
        }
        /// <summary>
        /// Moves the left end of the view window, mirroring sliderHigh. A value right of sliderHigh
        /// is ignored, the axis Minimum follows unless byAxis is set, and the track widens for a
        /// value below sliderMin.
        /// </summary>
        public double sliderLow
        {
            get
            {
                return _sliderLow;
            }
            set
            {
                
                    
                if (value > sliderHigh)
                    return;
                if (!byAxis)
                {
                    if (_plot.Axes.Count > 0)
                    {
                        blockUpdate = true;
                        _plot.Axes[0].Reset();
                        _plot.Axes[0].Minimum = value;
                        _plot.InvalidatePlot(true);
                        OnPropertyChanged("ChartModel");
                        blockUpdate = false;

                    }
                }
                
                // Only a move to the left can make the window too wide, so only then is sliderHigh
                // pulled along. With a one-day range, sliderHigh 105 and a new value 103,
                // sliderHigh becomes 104.
                if (value < _sliderLow)
                {
                    if (value < sliderMin)
                    {
                        sliderMin = value;
                        _sliderLow = _sliderMin;
                    }
                    else
                        _sliderLow = value;
                    if (sliderHigh - _sliderLow > _plot.Axes[0].MaximumRange)
                    {
                        sliderHigh = value + _plot.Axes[0].MaximumRange;
                    }
                }

                else
                {
                    if (value < sliderMin)
                    {
                        sliderMin = value;
                        _sliderLow = _sliderMin;
                    }
                    else
                        _sliderLow = value;
                }
                lVal = DateTimeAxis.ToDateTime(value).ToString("dd.MM.yyyy HH:mm:ss"); 
                OnPropertyChanged("LowerValue");
                OnPropertyChanged("sliderLow");
            }
        }

        /// <summary>
        /// The selected item of the device list; Connect reads its text and RemoveDevice removes
        /// it.
        /// </summary>
        public ListBoxItem SelectedItem
        {
            get
            {
                return _current;
            }
            set
            {
                _current = value;
            }
        }

        /// <summary>
        /// Holds the manual addresses from Devices.txt and the discovered "*" entries.
        /// </summary>
        public ObservableCollection<ListBoxItem> DeviceItems
        {
            get
            {
                return lb;
            }
            set
            {
                lb = value;
            }
        }

        /// <summary>
        /// Set by a left click on an event line and cleared by blockTimer; while it is set, further
        /// clicks are ignored.
        /// </summary>
        bool block = false;
        private ObservableCollection<ListBoxItem> lb;
        private int MaxEntries;
        private System.Timers.Timer blockTimer;
        private string webstr = "";
        private BackgroundWorker connectWorker;
        private BackgroundWorker logWorker;
        /// <summary>
        /// Raw bytes of the operating log, either downloaded or read from a file. Null means no
        /// operating log is loaded, which PrintReport and the exports check.
        /// </summary>
        private byte[] logFile;
        /// <summary>
        /// Raw bytes of the sequence log. CreateSLogData renumbers its records in place through
        /// FixFile, so ExportLog writes out the renumbered bytes.
        /// </summary>
        private byte[] sLogFile;
        private uint deviceTime;
        private uint startTime;
        private uint expectedTime;
        /// <summary>
        /// The record number the readers accept next. The readers' callers add one after every
        /// record, whether kept or skipped, so a record is accepted only when its number equals the
        /// starting number plus its distance from the starting record.
        /// </summary>
        private uint expectedNr;
        /// <summary>
        /// Series for the single-drive layout, recreated by each FillGraph call; UpdateGraph adds
        /// the checked ones to the model.
        /// </summary>
        private LineSeries freq;
        private LineSeries voltage;
        private LineSeries current;
        private LineSeries cTemp;
        private LineSeries bTemp;
        private LineSeries pressure1;
        private LineSeries pressure2;
        private LineSeries pressure3;
        /// <summary>
        /// Point lists reused across loads: FillGraph clears them, fills them and sets them as the
        /// ItemsSource of the matching series.
        /// </summary>
        private ObservableCollection<DataPoint> freqp;
        private ObservableCollection<DataPoint> voltp;
        private ObservableCollection<DataPoint> currp;
        private ObservableCollection<DataPoint> ctempp;
        private ObservableCollection<DataPoint> btempp;
        private ObservableCollection<DataPoint> press1p;
        private ObservableCollection<DataPoint> press2p;
        private ObservableCollection<DataPoint> press3p;
        private WebClient webC;



        private ListBoxItem _current;

        /// <summary>
        /// View flags; the Checked setters and setGrid keep one of the three true.
        /// </summary>
        private bool _mainChecked = true;
        private bool _graphChecked;
        private bool _listChecked;
        private bool _UsePoints;
        /// <summary>
        /// Series checkboxes, all on by default; each setter redraws through UpdateGraph.
        /// </summary>
        private bool _dfChecked = true;
        private bool _RFChecked = true;
        private bool _DCChecked = true;
        private bool _RCChecked = true;
        private bool _DPChecked = true;
        private bool _RPChecked = true;
        private bool _DTChecked = true;
        private bool _RTChecked = true;
        private bool _CPChecked = true;
        private bool _freqChecked = true;
        private bool _voltChecked = true;
        private bool _currChecked = true;
        private bool _press1Checked = true;
        private bool _press2Checked = true;
        private bool _press3Checked = true;
        private bool _cTempChecked = true;
        private bool _bTempChecked = true;
        private bool _isBtnGridEnabled=true;
        private bool _useAnnos = true;
        private string _sftver;
        private string _tpufw;
        private string _tpuser;
        private string _cvtser;
        private string _pumpser;

        /// <summary>
        /// Series for the two-drive layout: the ru* and dry* pairs plot side by side, and
        /// combinedPower shows the sum of both powers.
        /// </summary>
        private LineSeries dryFreq;
        private LineSeries dryCurrent;
        private LineSeries dryPower;
        private LineSeries dryTemp;
        private LineSeries ruFreq;
        private LineSeries ruCurrent;
        private LineSeries ruPower;
        private LineSeries combinedPower;
        private LineSeries ruTemp;
        private ObservableCollection<DataPoint> dryFreqp;
        private ObservableCollection<DataPoint> dryCurrentp;
        private ObservableCollection<DataPoint> dryPowerp;
        private ObservableCollection<DataPoint> dryTempp;
        private ObservableCollection<DataPoint> ruFreqp;
        private ObservableCollection<DataPoint> ruCurrentp;
        private ObservableCollection<DataPoint> ruPowerp;
        private ObservableCollection<DataPoint> ruTempp;
        private ObservableCollection<DataPoint> combinedPowerp;

        private PlotModel _plot;

        public PlotModel ChartModel {
            get
            {
                return _plot;
            }
            private set
            {
                _plot = value;

            }
        }

        /// <summary>
        /// Event lines that FillGraph builds from sLog. UpdateGraph adds them back to the model
        /// after each clear while IsAnnoChecked is on.
        /// </summary>
        List<Annotation> annos;
                                        

        public Visibility MainGridVisible
        {
            get
            {
                if (_mainChecked)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility ChartGridVisible
        {
            get
            {
                if (_graphChecked)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility ListGridVisible
        {
            get
            {
                if (_listChecked)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A false value is ignored. Views switch by setting another view to true, and setGrid then
        /// clears the other two flags.
        /// </summary>
        public bool MainChecked
        {
            get
            {
                return _mainChecked;
            }
            set
            {
                if (value)
                {
                    _mainChecked = value;
                    setGrid(0);
                }
            }

        }

        /// <summary>
        /// Switching to the chart view also redraws it with the current checkbox state.
        /// </summary>
        public bool GraphChecked
        {
            get
            {
                return _graphChecked;
            }
            set
            {
                if (value)
                {
                    _graphChecked = value;
                    setGrid(1);
                    UpdateGraph(IsV1000);
                }
            }

        }

        public bool ListChecked
        {
            get
            {
                return _listChecked;
            }
            set
            {
                if (value)
                {
                    _listChecked = value;
                    setGrid(2);
                }
            }
        }
        /// <summary>
        /// Parsed operating-log records in reading order, oldest first.
        /// </summary>
        private ObservableCollection<LogEntry> Log;
        /// <summary>
        /// Parsed sequence-log events. For some event codes the entries are the ELOGS1 to ELOGS5
        /// subtypes, which carry extra fields.
        /// </summary>
        private ObservableCollection<ELOG> sLog;

        public ObservableCollection<LogEntry> LogList
        {
            get
            {
                return Log;
            }
        }
        public ObservableCollection<ELOG> SLogList
        {
            get
            {
                return sLog;
            }
        }

        /// <summary>
        /// Selecting an event row also selects the operating-log row at its time: either the row
        /// with the same timestamp, or the first row whose timestamp reaches the event right after
        /// a row before it. For example, rows at 100, 160 and 220 with an event at 170 select row
        /// 2. An event before the first row or after the last selects nothing new.
        /// </summary>
        public int SlogSelIndex
        {
            get
            {
                return _slogSelIndex;
            }
            set
            {
                // A WPF list reports -1 when its selection is cleared; that value is ignored.
                if (value < 0)
                    return;
                _slogSelIndex = value;
                OnPropertyChanged("SlogSelIndex");

				uint selectedTimestamp = sLog[value].ulTime;
                for (int i=0; i < Log.Count; i++)
                {
                    if (Log[i].timeStamp == selectedTimestamp)
                    {
                        ClogSelIndex = i;
                        break;
                    }
                    else if (i > 0
						&& Log[i - 1].timeStamp < selectedTimestamp
						&& Log[i].timeStamp >= selectedTimestamp)
                    {
                        ClogSelIndex = i;
                        break;
                    }
                }
            }
        }

        public int ClogSelIndex
        {
            get
            {
                return _clogSelIndex;
            }
            set
            {

                _clogSelIndex = value;
                OnPropertyChanged("ClogSelIndex");

            }
        }
        /// <summary>
        /// Clears the two flags other than view i (0 main, 1 chart, 2 list) and raises every
        /// visibility and checked property, so the view re-reads all three views at once.
        /// </summary>
        private void setGrid(int i)
        {
            switch (i)
            {
                case 0:
                    _listChecked = false;
                    _graphChecked = false;
                    break;
                case 1:
                    _mainChecked = false;
                    _listChecked = false;
                    break;
                case 2:
                    _mainChecked = false;
                    _graphChecked = false;
                    break;
            }
            OnPropertyChanged("ChartGridVisible");
            OnPropertyChanged("MainGridVisible");
            OnPropertyChanged("ListGridVisible");
            OnPropertyChanged("ListChecked");
            OnPropertyChanged("MainChecked");
            OnPropertyChanged("GraphChecked");
            OnPropertyChanged("CheckVisible");
            OnPropertyChanged("V1000CheckVisible");
            OnPropertyChanged("SeqWidth");
            OnPropertyChanged("IsPress3Visible");
        }

        /// <summary>
        /// NaN is WPF's automatic width, so a bound width sizes itself.
        /// </summary>
        public double SeqWidth
        {
            get
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// True after a successful Connect; the setter ignores its value.
        /// </summary>
        public bool GraphEnabled
        {
            get
            {
                return _connected;
            }
            set
            {

            }
        }

        /// <summary>
        /// Switches cross markers on or off for freq, current, voltage, both temperatures and the
        /// three pressures, then redraws; the two-drive frequency, current, power and temperature
        /// series keep their markers.
        /// </summary>
        public bool UsePoints
        {
            get
            {
                return _UsePoints;
            }
            set
            {
                _UsePoints = value;
                if (value == false)
                {
                    togglePoint(freq, MarkerType.None);
                    togglePoint(current, MarkerType.None);
                    togglePoint(voltage, MarkerType.None);
                    togglePoint(cTemp, MarkerType.None);
                    togglePoint(bTemp, MarkerType.None);
                    togglePoint(pressure1, MarkerType.None);
                    togglePoint(pressure2, MarkerType.None);
                    togglePoint(pressure3, MarkerType.None);
                }
                else
                {
                    togglePoint(freq, MarkerType.Cross);
                    togglePoint(current, MarkerType.Cross);
                    togglePoint(voltage, MarkerType.Cross);
                    togglePoint(cTemp, MarkerType.Cross);
                    togglePoint(bTemp, MarkerType.Cross);
                    togglePoint(pressure1, MarkerType.Cross);
                    togglePoint(pressure2, MarkerType.Cross);
                    togglePoint(pressure3, MarkerType.Cross);
                }
                UpdateGraph(IsV1000);
                OnPropertyChanged("UsePoints");
            }
        }
        /// <summary>
        /// The marker outline takes the series colour, so markers match their line.
        /// </summary>
        public void togglePoint(LineSeries ls, MarkerType mt)
        {
            ls.MarkerType = mt;
            ls.MarkerStroke = ls.Color;
        }
        /// <summary>
        /// This and the series checkbox properties below share one pattern: store the flag, redraw
        /// through UpdateGraph, then notify. IsDF to IsCP apply to the two-drive layout and the
        /// others to the single-drive one, except the first two pressures, which both layouts use.
        /// </summary>
        public bool IsDFChecked
        {
            get
            {
                return _dfChecked;
            }
            set
            {
                _dfChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsDFChecked");
            }
        }

        public bool IsRFChecked
        {
            get
            {
                return _RFChecked;
            }
            set
            {
                _RFChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsRFChecked");
            }
        }

        public bool IsDCChecked
        {
            get
            {
                return _DCChecked;
            }
            set
            {
                _DCChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsDCChecked");
            }
        }

        public bool IsRCChecked
        {
            get
            {
                return _RCChecked;
            }
            set
            {
                _RCChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsRCChecked");
            }
        }

        public bool IsDPChecked
        {
            get
            {
                return _DPChecked;
            }
            set
            {
                _DPChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsDPChecked");
            }
        }

        public bool IsRPChecked
        {
            get
            {
                return _RPChecked;
            }
            set
            {
                _RPChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsRPChecked");
            }
        }

        public bool IsDTChecked
        {
            get
            {
                return _DTChecked;
            }
            set
            {
                _DTChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsDTChecked");
            }
        }

        public bool IsRTChecked
        {
            get
            {
                return _RTChecked;
            }
            set
            {
                _RTChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsRTChecked");
            }
        }

        public bool IsCPChecked
        {
            get
            {
                return _CPChecked;
            }
            set
            {
                _CPChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsCPChecked");
            }
        }

        public bool IsFreqChecked
        {
            get
            {

                return _freqChecked;
            }
            set
            {
                _freqChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsFreqChecked");
            }
        }

        public bool IsVoltChecked
        {
            get
            {
                return _voltChecked;
            }
            set
            {
                _voltChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsVoltChecked");
            }
        }

        public bool IsCurrChecked
        {
            get
            {
                return _currChecked;
            }
            set
            {
                _currChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsCurrChecked");

            }
        }

        public bool IsPress1Checked
        {
            get
            {
                return _press1Checked;
            }
            set
            {
                _press1Checked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsPress1Checked");
            }
        }

        public bool IsPress2Checked
        {
            get
            {
                return _press2Checked;
            }
            set
            {
                _press2Checked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsPress2Checked");
            }
        }

        /// <summary>
        /// The third-pressure checkbox shows only for the IsSMART layout, and UpdateGraph plots
        /// pressure3 only while it is visible.
        /// </summary>
        public Visibility IsPress3Visible
        {
            get
            {
                if (_isSmart)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public bool IsPress3Checked
        {
            get
            {
                return _press3Checked;
            }
            set
            {
                _press3Checked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsPress3Checked");
            }
        }

        public bool IscTempChecked
        {
            get
            {
                return _cTempChecked;
            }
            set
            {
                _cTempChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IscTempChecked");
            }
        }

        public bool IsbTempChecked
        {
            get
            {
                return _bTempChecked;
            }
            set
            {
                _bTempChecked = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsbTempChecked");
            }
        }

        public bool IsButtonGridEnabled
        {
            get
            {
                return _isBtnGridEnabled;
            }
            set
            {
                _isBtnGridEnabled = value;
                OnPropertyChanged("IsButtonGridEnabled");
            }
        }

        /// <summary>
        /// Turns the sequence-log event lines on or off.
        /// </summary>
        public bool IsAnnoChecked
        {
            get
            {
                return _useAnnos;
            }
            set
            {
                _useAnnos = value;
                UpdateGraph(IsV1000);
                OnPropertyChanged("IsAnnoChecked");
            }
        }

        public string IPText
        {
            get
            {
                return _ipText;
            }
            set
            {
                _ipText = value;
                OnPropertyChanged("IPText");
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return _sftver;
            }
            set
            {
                _sftver = value;
                OnPropertyChanged("SoftwareVersion");
            }
        }

        /// <summary>
        /// TPUFW, TPUSER, CVTSER and PUMPSER store the value with a label in front, so even an
        /// empty value leaves the label, as in "TPU Firmware: ".
        /// </summary>
        public string TPUFW
        {
            get
            {
                return _tpufw;
            }
            set
            {
                _tpufw = "TPU Firmware: " + value;
                OnPropertyChanged("TPUFW");
            }
        }

        public string TPUSER
        {
            get
            {
                return _tpuser;
            }
            set
            {
                _tpuser = "TPU Serial Number: " + value;
                OnPropertyChanged("TPUSER");
            }
        }

        /// <summary>
        /// The label depends on IsV1000 at the moment of setting, so Connect settles IsV1000 before
        /// setting these.
        /// </summary>
        public string CVTSER
        {
            get
            {
                return _cvtser;
            }
            set
            {
                if(!IsV1000)
                    _cvtser = "Converter Serial Number: " + value;
                else
                    _cvtser = "Ruvac Serial Number: " + value;
                OnPropertyChanged("CVTSER");
            }
        }

        public string PUMPSER
        {
            get
            {
                return _pumpser;
            }
            set
            {
                
                if (!IsV1000)
                    _pumpser = "Pump Serial Number: " + value;
                else
                    _pumpser = "Dryvac Serial Number: " + value;
                OnPropertyChanged("PUMPSER");
            }
        }

        public string PumpText
        {
            get
            {
                return _pumpText;
            }
            set
            {
                _pumpText = value;
                OnPropertyChanged("PumpText");
            }
        }


        public string ConvText
        {
            get
            {
                return _convText;
            }
            set
            {
                _convText = value;
                OnPropertyChanged("ConvText");
            }
        }


        public string DownloadText
        {
            get
            {
                return _downloadText;
            }
            set
            {
                _downloadText = value;
                OnPropertyChanged("DownloadText");
            }
        }

        public string Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                OnPropertyChanged("Context");
            }
        }

        /// <summary>
        /// Writes an HTML table of the operating-log rows inside the visible time window, with a
        /// PNG of the chart beside it. The first row at or after each window limit marks where the
        /// table starts and ends. It returns at once when no operating log is loaded or the save
        /// dialog is cancelled.
        /// </summary>
        public void PrintReport()
        {
            if (logFile == null)
                return;
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "Log report|*.htm";
            if (sfd.ShowDialog() != true)
                return;
            // The visible limits of the time axis, after any pan or zoom, converted to Unix
            // seconds.
            uint start = DateTimeToUnix(DateTimeAxis.ToDateTime(_plot.Axes[0].ActualMinimum));
            uint end = DateTimeToUnix(DateTimeAxis.ToDateTime(_plot.Axes[0].ActualMaximum));
            LogEntry startl = null;
            LogEntry endl = null;
            // A single pass finds both bounds and stops once both are found. Example: rows at 100,
            // 200 and 300 with a window of 150 to 250 pick 200 as the start and 300 as the end.
            foreach (LogEntry l in Log)
            {
                if (startl == null)
                    if (l.timeStamp >= start)
                    {
                        startl = l;
                        if (endl != null)
                            break;
                    }
                if (endl == null)
                    if (l.timeStamp >= end)
                    {
                        endl = l;
                        if (startl != null)
                            break;
                    }
                    
            }
            StringBuilder sb = new StringBuilder();
            // The two-drive layout has its own columns. For the single-drive layout, IsSMART swaps
            // the operating-hours column for a third pressure column.
            if (!IsV1000)
            {   
                // The image tag names the PNG written at the end by file name only, so the report
                // and the image must stay in the same folder: "r.htm" refers to "r.png".
                string str = "<html><head><style>table {  border-collapse: collapse; }   table, th, td { border: 1px solid black;}</style></head><img src=\"" + sfd.SafeFileName.Replace(".htm", ".png") + "\"/><table style=\"width:1280px;\"><thead><tr><th class=\"br timestamp\">Timestamp</th><th class=\"br frequency\">Operating Hours</th><th class=\"br frequency\">Pump State</th><th class=\"br frequency\">Frequency</th><th class=\"br voltage\">Voltage</th><th class=\"br current\">Motor current</th><th class=\"br conv_temp\">Converter Temperature</th><th class=\"br bearing_temp\">Bearing Temperature</th><th class=\"br pressure_1\">Pressure 1</th><th class=\"pressure_2\">Pressure 2</th></tr></thead><tbody>";
                if (!IsSMART)
                {
                    sb.AppendLine(str);
                }
                else
                {
                    str = "<html><head><style>table {  border-collapse: collapse; }   table, th, td { border: 1px solid black;}</style></head><img src=\"" + sfd.SafeFileName.Replace(".htm", ".png") + "\"/><table style=\"width:1280px;\"><thead><tr><th class=\"br timestamp\">Timestamp</th><th class=\"br frequency\">Pump State</th><th class=\"br frequency\">Frequency</th><th class=\"br voltage\">Voltage</th><th class=\"br current\">Motor current</th><th class=\"br conv_temp\">Converter Temperature</th><th class=\"br bearing_temp\">Bearing Temperature</th><th class=\"br pressure_1\">Pressure 1</th><th class=\"pressure_2\">Pressure 2</th><th class=\"br frequency\">Pressure 3 (iX only)</th></tr></thead><tbody>";
                    sb.AppendLine(str);
                }
                
                // The loop writes rows from startI through endI inclusive.
                int endI = Log.IndexOf(endl);
                int startI = Log.IndexOf(startl);
                int i = 0;
                foreach (LogEntry l in Log)
                {
                    if (i < startI)
                    { i++; continue; }
                    if (i > endI)
                        break;
                    else i++;
                    if (!IsSMART)
                    {
                        str = "<tr><td>" + l.UTCtimeStamp + "</td><td>" + l.operatingHours + "</td><td>" + l.pumpState + "</td><td>" + l.frequency
                    + "</td><td>" + l.voltage + "</td><td>" + l.current + "</td><td>" + l.cTemp + "</td><td>" + l.bTemp + "</td><td>" + l.pressure1 + "</td><td>" + l.pressure2 + "</td></tr>";
                    } else
                    {
                        str = "<tr><td>" + l.UTCtimeStamp + "</td><td>" + l.pumpState + "</td><td>" + l.frequency
                    + "</td><td>" + l.voltage + "</td><td>" + l.current + "</td><td>" + l.cTemp + "</td><td>" + l.bTemp + "</td><td>" + l.pressure1 + "</td><td>" + l.pressure2 + "</td><td>" + l.pressure3iX + "</td></tr>";
                    }
                        sb.AppendLine(str);
                }
                str = "</tbody></table></html>";
                sb.AppendLine(str);
                File.WriteAllText(sfd.FileName, sb.ToString());
            }
            else
            {
                string str = "<html><head><style>table {  border-collapse: collapse; }   table, th, td { border: 1px solid black;}</style></head><img src=\"" + sfd.SafeFileName.Replace(".htm", ".png") + "\"/><table style=\"width:1280px;\"><thead><tr><th class=\"br timestamp\">Timestamp</th><th class=\"br frequency\">Operating Hours</th><th class=\"br frequency\">Pump State</th><th class=\"br frequency\">DV Frequency</th><th class=\"br current\">DV Current</th><th class=\"br voltage\">DV Power</th><th class=\"br conv_temp\">DV Temperature</th><th class=\"br frequency\">WH Frequency</th><th class=\"br current\">WH Current</th><th class=\"br voltage\">WH Power</th><th class=\"br conv_temp\">WH Temperature</th><th class=\"br pressure_1\">Pressure 1</th><th class=\"pressure_2\">Pressure 2</th></tr></thead><tbody>";
                sb.AppendLine(str);

                int endI = Log.IndexOf(endl);
                int startI = Log.IndexOf(startl);
                int i = 0;
                foreach (LogEntry l in Log)
                {
                    // Same row window as the single-drive branch, written with the two-drive
                    // columns.
                    if (i < startI)
                    { i++; continue; }
                    if (i > endI)
                        break;
                    else i++;

                    str = "<tr><td>" + l.UTCtimeStamp + "</td><td>" + l.operatingHours + "</td><td>" + l.pumpState + "</td><td>" + l.dryFreq
                + "</td><td>" + l.dryCurrent + "</td><td>" + l.dryPower + "</td><td>" + l.dryTemp + "</td><td>" + l.ruFreq + "</td><td>" + l.ruCurrent + "</td><td>" + l.ruPower + "</td><td>" + l.ruTemp + "</td><td>" + l.pressure1 + "</td><td>" + l.pressure2 + "</td></tr>";
                    sb.AppendLine(str);
                }
                str = "</tbody></table></html>";
                sb.AppendLine(str);
                File.WriteAllText(sfd.FileName, sb.ToString());
            }
                                    
            // Same path as the report but ending in .png, drawn at 1280 by 800 pixels at 96 dpi on
            // a light grey background.
            FileStream fs = File.Create(sfd.FileName.Replace(".htm",".png"));
            OxyPlot.Wpf.PngExporter.Export(ChartModel, fs, 1280, 800, OxyColor.FromUInt32(0xFFF2F2F2), 96);
            fs.Close();
        }
        private RelayCommand _reportCmd;
        /// <summary>
        /// canConnect always returns true, so the command is always enabled and PrintReport checks
        /// for data itself.
        /// </summary>
        public ICommand PrintReportCmd
        {
            get
            {
                if(_reportCmd==null)
                {
                    _reportCmd = new RelayCommand(param => PrintReport(), param => canConnect());
                }
                return _reportCmd;
            }
        }

        private RelayCommand _connectCmd;

        public ICommand ConnectCmd {
            get{
                if (_connectCmd == null)
                    _connectCmd = new RelayCommand(param => Connect(), param => canConnect());
                return _connectCmd;
            }
        }

        /// <summary>
        /// The address typed for AddDevice. It raises no change notification and is read only when
        /// the command runs.
        /// </summary>
        public string DeviceText
        {
            get
            {
                return _devIP;
            }
            set
            {
                _devIP = value;
            }
        }

        public bool _connected;
        private RelayCommand _devCmd;

        public ICommand AddDeviceCmd
        {
            get
            {
                if(_devCmd==null)
                {
                    _devCmd = new RelayCommand(param => AddDevice(), param => true);
                }
                return _devCmd;
            }
        }

        /// <summary>
        /// Accepts only text that IPAddress.Parse can read and shows a message otherwise. A new
        /// address is added to the list and appended to Devices.txt, creating the folder first; an
        /// address already listed is neither added nor written again.
        /// </summary>
        private void AddDevice()
        {
            try
            {
                IPAddress.Parse(_devIP);
            } catch
            {
                MessageBox.Show("Error parsing Device IP");
                return;
            }
            
            if (!DeviceItems.Any(item => item.Content.ToString() == _devIP))
            {
                DeviceItems.Add(new ListBoxItem() { Name = "newDev", Content = _devIP });
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RenviVia\\DataViewer");
                using (StreamWriter outputFile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RenviVia\\DataViewer\\Devices.txt", true))
                {
                    outputFile.WriteLine(_devIP);
                }
                OnPropertyChanged("DeviceItems");
            }

        }
        private RelayCommand _remdevCmd;
        public ICommand RemDeviceCmd
        {
            get
            {
                if (_remdevCmd == null)
                {
                    _remdevCmd = new RelayCommand(param => RemoveDevice(), param => true);
                }
                return _remdevCmd;
            }
        }

        /// <summary>
        /// Removes the selected item. If Devices.txt exists, it is rewritten from the remaining
        /// items, leaving out discovered "*" entries so only manual addresses are saved.
        /// </summary>
        private void RemoveDevice()
        {
            DeviceItems.Remove(SelectedItem);
            OnPropertyChanged("DeviceItems");
            if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RenviVia\\DataViewer\\Devices.txt"))
                return;
            using (StreamWriter outputFile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RenviVia\\DataViewer\\Devices.txt", false))
            {
                foreach (var item in DeviceItems)
                {
                    if (item.Content.ToString().StartsWith("*"))
                        continue;
                    outputFile.WriteLine(item.Content);
                }
                
            }

        }

        private bool canConnect()
        {
            return true;
        }

        private RelayCommand _exportLogCmd;

        public ICommand ExportLogCmd
        {
            get
            {
                if (_exportLogCmd == null)
                {
                    _exportLogCmd = new RelayCommand(param => ExportLog(), param => true);
                }
                return _exportLogCmd;
            }
        }

        private RelayCommand _exportCSVCmd;

        public ICommand ExportCSVCmd
        {
            get
            {
                if (_exportCSVCmd == null)
                {
                    _exportCSVCmd = new RelayCommand(param => ExportCSV(), param => true);
                }
                return _exportCSVCmd;
            }
        }

        /// <summary>
        /// Writes the operating log as semicolon-separated text: one line per Log record in list
        /// order, under a header whose columns depend on IsV1000 and IsSMART. Nothing happens when
        /// no log is loaded or the dialog is cancelled. An invalid record keeps its timestamp and
        /// fills every other column with N/A.
        /// </summary>
        private void ExportCSV()
        {
            if (logFile == null && sLogFile == null)
                return;
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "CSV files|*.csv";
            if (sfd.ShowDialog()==true)
            {
                StringBuilder sb = new StringBuilder();
                if (!IsV1000)
                {
                    string str = "RTC Time (UTC);Converter Time;Pump State;Frequency;Voltage;Current;Converter Temperature;Bearing Temperature;Pressure 1;Pressure 2";
                    if (!IsSMART)
                    {
                        sb.AppendLine(str);
                    } else
                    {
                        str = "RTC Time (UTC);Pump State;Frequency;Voltage;Current;Converter Temperature;Bearing Temperature;Pressure 1;Pressure 2;Pressure 3";
                        sb.AppendLine(str);
                    }
                    
                    foreach (LogEntry l in Log)
                    {
                        if (l.valid)
                        {
							//there is no Converter Time in the SMART log file...
                            if (!IsSMART) {
                                // The second column holds operatingHours under the converter-time
                                // header. The IsSMART layout has no such value, so it drops that
                                // column and adds pressure 3 at the end.
                                str = l.UTCtimeStamp + ";" + l.operatingHours + ";" + l.pumpState + ";" + l.frequency
                                + ";" + l.voltage + ";" + l.current + ";" + l.cTemp + ";" + l.bTemp + ";" + l.pressure1 + ";" + l.pressure2;
                            }
                            else
                            {
                                str = l.UTCtimeStamp + ";" + l.pumpState + ";" + l.frequency
                                + ";" + l.voltage + ";" + l.current + ";" + l.cTemp + ";" + l.bTemp + ";" + l.pressure1 + ";" + l.pressure2 + ";" + l.pressure3iX;
                            }
                            sb.AppendLine(str);
                        }
                        else
                        {
                            // Nine N/A fields follow the timestamp, matching the ten header
                            // columns; the two-drive line below has twelve for thirteen columns.
                            str = l.UTCtimeStamp + ";N/A;N/A;N/A;N/A;N/A;N/A;N/A;N/A;N/A";
                            sb.AppendLine(str);
                        }
                    }

                    File.WriteAllText(sfd.FileName, sb.ToString());
                }
                else
                {
                    string str = "RTC Time (UTC);Operating Hours;Pump State;DV Frequency;DV Current;DV Power; DV Temp;WH Frequency;WH Current;WH Power;WH Temp;Pressure 1;Pressure 2";
                    sb.AppendLine(str);
                    foreach (LogEntry l in Log)
                    {
                        if (l.valid)
                        {
                            str = l.UTCtimeStamp + ";" + l.operatingHours + ";" + l.pumpState + ";" + l.dryFreq
                        + ";" + l.dryCurrent + ";" + l.dryPower + ";" + l.dryTemp + ";" + l.ruFreq + ";" + l.ruCurrent + ";" + l.ruPower + ";" + l.ruTemp + ";" + l.pressure1 + ";" + l.pressure2;
                            sb.AppendLine(str);
                        }
                        else
                        {
                            str = l.UTCtimeStamp + ";N/A;N/A;N/A;N/A;N/A;N/A;N/A;N/A;N/A;N/A;N/A;N/A";
                            sb.AppendLine(str);
                        }
                    }

                    File.WriteAllText(sfd.FileName, sb.ToString());
                }
            }
        }

        /// <summary>
        /// Saves the raw log bytes as loaded. With both logs loaded, the sequence log goes beside
        /// the chosen file with -seq added before .log; with only a sequence log, it takes the
        /// chosen name. Example: a.log gives a.log and a-seq.log.
        /// </summary>
        private void ExportLog()
        {
            if (logFile == null && sLogFile == null)
                return;
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "Log files|*.log";
            if (sfd.ShowDialog()==true)
            {
                string seqname = sfd.FileName.Replace(".log", "-seq.log");
                if (logFile!=null)
                    File.WriteAllBytes(sfd.FileName, logFile);
                else
                    seqname = sfd.FileName;
                if (sLogFile != null)
                    File.WriteAllBytes(seqname, sLogFile);
            }

        }

        private RelayCommand _clearDataCmd;
        /// <summary>
        /// Shows the chart around the selected operating-log row. With more than 512 rows, the
        /// window spans up to 511 rows: centred when 255 rows lie before the selection and more
        /// than 256 after it, ending at the selection when 511 lie before, or starting at it when
        /// more than 511 follow. Example: with 1000 rows and row 600 selected, 1000 − 600 = 400
        /// &gt; 256 and 600 ≥ 255, so rows 345 to 855 are shown.
        /// </summary>
        internal void switchToGraph()
        {
            // Setting GraphChecked redraws first, so the slider moves below act on the current
            // series.
            GraphChecked = true;
            if (Log.Count > 512)
            {
                if (Log.Count - _clogSelIndex > 256 && _clogSelIndex >= 255)
                {
                    sliderLow = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[_clogSelIndex - 255].timeStamp));
                    sliderHigh = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[_clogSelIndex + 255].timeStamp));
                } else if (_clogSelIndex >= 511)
                {
                    sliderLow = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[_clogSelIndex - 511].timeStamp));
                    sliderHigh = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[_clogSelIndex].timeStamp));
                } else if (Log.Count - _clogSelIndex > 511)
                {
                    sliderLow = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[_clogSelIndex].timeStamp));
                    sliderHigh = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[_clogSelIndex + 511].timeStamp));
                }                    
             } else if (Log.Count < 512 || _clogSelIndex < 512)
            { 
                // With 512 rows or fewer, the whole log is shown.
                sliderLow = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[0].timeStamp));
                sliderHigh = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[Log.Count - 1].timeStamp));
            }

        }

        public ICommand ClearDataCmd
        {
            get
            {
                if(_clearDataCmd==null)
                {
                    _clearDataCmd = new RelayCommand(param=>ClearData(),param=>true);
                }
                return _clearDataCmd;
            }
        }

        /// <summary>
        /// Drops both logs, their records and the plot's axes and series. With no axes left, the
        /// chart placeholder shows and the slider hides. The span selection and span list are
        /// emptied, so the next load starts with no span chosen.
        /// </summary>
        private void ClearData()
        {
            sLogFile = null;
            logFile = null;
            Log.Clear();
            sLog.Clear();
            _plot.Axes.Clear();
            _plot.Series.Clear();
            _plot.InvalidatePlot(true);
            DownloadText = "";
            OnPropertyChanged("IsSliderVisible");
            _currentTime = null;
            timePoints.Clear();
            OnPropertyChanged("TimeComboItems");
        }

        private RelayCommand _getLogcmd;

        public ICommand GetLogCmd
        {
            get
            {
                if (_getLogcmd == null)
                {
                    _getLogcmd = new RelayCommand(param => DownloadLog(), param => canDownload());
                }
                return _getLogcmd;
            }
        }

        private RelayCommand _openLogcmd;

        public ICommand OpenLogCmd
        {
            get
            {
                if (_openLogcmd == null)
                {
                    _openLogcmd = new RelayCommand(param => OpenLog(), param => true);
                }
                return _openLogcmd;
            }
        }

        /// <summary>
        /// Downloads the operating log from /z200 and then the sequence log from /z100 of the
        /// connected device, chaining the two through their completion handlers. It needs a prior
        /// Connect and clears any loaded data first.
        /// </summary>
        private void DownloadLog()
        {
            if (con == null || con == "")
            {
                MessageBox.Show("Please connect to device first!");
                return;
            }
            // Clearing first means a failed download leaves none of the earlier data half in
            // place.
            ClearData();
            WebClient wc = new WebClient();
            wc.Proxy = null;
            wc.DownloadProgressChanged += wc_LogProgressChanged;
            // WebClient raises its progress and completion events through the synchronization
            // context of the calling thread, here the UI thread, so the handlers can set bound
            // properties.
            wc.DownloadDataAsync(new Uri("http://" + con + "/z200"));
            wc.DownloadDataCompleted += Wc_LogDownloadCompleted;
            // The wait cursor and the disabled buttons stay until the last completion handler or
            // DownloadFailed restores them.
            Mouse.OverrideCursor = Cursors.Wait;
            IsButtonGridEnabled = false;

        }

       
        

        /// <summary>
        /// Stores the operating-log bytes and starts the sequence-log download. Parsing waits until
        /// both are in, so CreateLogData can build the records, event lines and chart in one go.
        /// </summary>
        private void Wc_LogDownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (DownloadFailed(e))
                return;
            logFile = e.Result;
            MaxEntries = (logFile.Length - 8187) / 32;
            WebClient wc = new WebClient();
            wc.Proxy = null;
            wc.DownloadProgressChanged += wc_SeqLogProgressChanged;
            wc.DownloadDataAsync(new Uri("http://" + con + "/z100"));
            wc.DownloadDataCompleted += Wc_SeqLogDownloadCompleted;
            

        }

        /// <summary>
        /// Ends the chain. CreateLogData parses the operating log and, since sLogFile is now set,
        /// goes on through CreateSLogData to FillGraph.
        /// </summary>
        private void Wc_SeqLogDownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (DownloadFailed(e))
                return;
            sLogFile = e.Result;
            CreateLogData();
            DownloadText = "Log: " + Log.Count + " Entries" + "   seq. Log: " + sLog.Count + " Entries";
            Mouse.OverrideCursor = null;
            IsButtonGridEnabled = true;

        }

        /// <summary>
        /// A failed download shows its error and gives the buttons and the cursor back.
        /// </summary>
        private bool DownloadFailed(DownloadDataCompletedEventArgs e)
        {
            if (e.Error == null)
                return false;
            MessageBox.Show("Error downloading log from " + con);
            Mouse.OverrideCursor = null;
            IsButtonGridEnabled = true;
            return true;
        }

        /// <summary>
        /// Shows the bytes received against a fixed total; wc_LogProgressChanged does the same for
        /// the operating log.
        /// </summary>
        private void wc_SeqLogProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadText = e.BytesReceived + " / " + "819195";
        }

        /// <summary>
        /// Loads one saved log file. The kind byte sits at offset 6 when the file starts with the
        /// five-byte tag that also sets IsSMART, and at offset 9 otherwise. Kind 'C' loads an
        /// operating log, kind 'S' a sequence log, and any other kind is ignored. Loading one kind
        /// keeps an already loaded log of the other kind, so opening both files in either order
        /// shows them together; loading the same kind again clears both first.
        /// </summary>
        private void OpenLog()
        {
            
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.Filter = "Log files|*.log";
            Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results 
            if (result == true)
            {
                // A file name containing .csv is skipped.
                if (!dlg.FileName.Contains(".csv"))
                {

                    byte[] tf = File.ReadAllBytes(dlg.FileName);
                    int offs = 9;
                    if (tf[0] == 'S' && tf[1] == 'M' && tf[2] == 'A' && tf[3] == 'R' && tf[4] == 'T')
                    {
                        IsSMART = true;
                        offs = 6;
                    }
                    else
                    {
                        IsSMART = false;
                    }

                    char config = (char)tf[offs];
                    if (config == 'C')
                    {

                        if (logFile != null)
                        {
                            ClearData();
                        }
                        logFile = File.ReadAllBytes(dlg.FileName);

                        Mouse.OverrideCursor = Cursors.Wait;
                        IsButtonGridEnabled = false;
                        CreateLogData();
                        DownloadText = "Log: " + Log.Count + " Entries" + "   seq. Log: " + sLog.Count + " Entries";
                        Mouse.OverrideCursor = null;
                        IsButtonGridEnabled = true;
                    }
                    else if (config == 'S')
                    {
                        if (sLogFile != null)
                        {
                            ClearData();
                        }
                        sLogFile = File.ReadAllBytes(dlg.FileName);

                        Mouse.OverrideCursor = Cursors.Wait;
                        IsButtonGridEnabled = false;

                        // CreateSLogData reads byte 8 again and uses its own result, so the
                        // argument chosen here does not change the outcome.
                        if (tf[8] == 0x56)
                        {
                            CreateSLogData(true);

                        }
                        else
                        {
                            CreateSLogData(false);
                        }
                        DownloadText = "Log: " + Log.Count + " Entries" + "   seq. Log: " + sLog.Count + " Entries";
                        Mouse.OverrideCursor = null;
                        IsButtonGridEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers sequence-log records in place. Starting at offset 4091, it writes 0, 1, 2, …
        /// into the number field of each record, reading through ms and writing through wr, and
        /// stops at the first record whose number is all ones. Both streams wrap sLogFile, so the
        /// array itself changes. Once the first record has been renumbered it holds 0, the lowest
        /// possible number, so FindFirstNr reports offset 4091 and the sequence log is read in file
        /// order.
        /// </summary>
        private void FixFile(BinaryReader ms, BinaryWriter wr)
        {
            ms.BaseStream.Position = 4091;
            int s = 0;
            while (ms.BaseStream.Position != ms.BaseStream.Length || ms.BaseStream.Position < ms.BaseStream.Length - 31)
            {
                uint entryNo = ms.ReadUInt32();
                ms.ReadBytes(28);
                if (entryNo !=uint.MaxValue)
                {
                    // The read has moved 32 bytes past the start of the record, so the writer
                    // steps back one record to overwrite its number.
                    wr.BaseStream.Position = ms.BaseStream.Position - 32;
                    wr.Write(s++);
                }
                else
                {
                    return;
                }
            }

        }



        private void CreateLogDataFromCSV(string[] strings)
        {
            MessageBox.Show("TODO LOAD CSV");
        }

        /// <summary>
        /// Scans every record from offset 4091 and returns the lowest record number, with the
        /// offset of the record that holds it. Example: numbers 7, 8, 9, 4, 5, 6 return 4 and the
        /// offset of the fourth record. The stream is left wherever the scan stopped, so callers
        /// reposition it.
        /// </summary>
        private UInt32 FindFirstNr(BinaryReader ms, out long offset)
        {
            ms.BaseStream.Position = 4091;
            UInt32 last = UInt32.MaxValue;
            UInt32 entryNo=0;
            offset = -1;
            while (ms.BaseStream.Position != ms.BaseStream.Length || ms.BaseStream.Position < ms.BaseStream.Length - 31)
            {
                entryNo = ms.ReadUInt32();
                
                ms.ReadBytes(28);
                if (entryNo < last)
                {
                    last = entryNo;
                    offset = ms.BaseStream.Position - 32;
                    if (offset < 0)
                        offset = 0;
                    // Reaching number 1 ends the scan early.
                    if (last == 1)
                        return last;
                }
            }
            return last;
        }

        /// <summary>
        /// Reads one 32-byte two-drive record at the current position. It returns 0 at endoffset or
        /// when fewer than 32 bytes remain, and 1 otherwise. A record whose number is not
        /// expectedNr is skipped whole. A matching record is added to Log only when its timestamp
        /// is non-zero and not older than the last kept record, and its number is not 0.
        /// </summary>
        public int readLogEntryV1000(BinaryReader br, long endoffset)
        {
            // Example: a 100-byte stream at position 69 has 31 bytes left, and 69 ≥ 100 − 31 stops
            // the read.
            if (br.BaseStream.Position == endoffset || br.BaseStream.Position >= br.BaseStream.Length - 31)
            {
                return 0;
            }
            else
            {
                LogEntry item = new LogEntry();
                item.EntryNo = br.ReadUInt32();
                if (item.EntryNo == expectedNr)
                {
                    item.timeStamp = br.ReadUInt32();
                    item.dryFreq = br.ReadInt16();
                    // Currents and powers are stored in tenths: a raw 153 becomes 15.3.
                    item.dryCurrent = br.ReadUInt16() / 10.0;
                    item.pressure1 = br.ReadSingle();
                    item.pressure2 = br.ReadSingle();
                    item.dryPower = br.ReadInt16() / 10.0;
                    item.dryTemp = br.ReadByte();
                    item.ruFreq = br.ReadInt16();
                    item.ruCurrent = br.ReadInt16() / 10.0;
                    item.ruPower = br.ReadInt16() / 10.0;
                    item.ruTemp = br.ReadByte();
                    item.pumpState = br.ReadByte();
                    item.crc8 = br.ReadByte();
                    item.valid = true;
                    item.IsV1000Drive = true;

                    //invalid time
                    if (item.timeStamp == 0)
                        item.valid = false;
                    else if (Log.Count >= 1 && Log[Log.Count - 1].timeStamp > item.timeStamp)
                    {
                        // An out-of-order record is not added. With the last kept record at 1000,
                        // a record at 990 is marked invalid and restamped 1001.
                        item.valid = false;
                        item.timeStamp = Log[Log.Count - 1].timeStamp + 1;
                    }
                    else if (item.EntryNo != 0)
                    {
                        // In this layout, a record numbered 0 is not added.
                        Log.Add(item);
                    }
                    return 1;
                }
                else
                {
                    // The number field is already read; skipping the other 28 bytes keeps the
                    // stream on a record boundary.
                    br.ReadBytes(28);
                    return 1;
                }
            }
        }

        /// <summary>
        /// Reads one 32-byte single-drive record the same way as readLogEntryV1000. The fields are:
        /// number, time, a third pressure for IsSMART or operating hours otherwise, two pressures,
        /// five 16-bit values, the state, and a last byte stored as crc8. The same rules decide
        /// whether the record is added to Log, except that number 0 is allowed here.
        /// </summary>
        public int readLogEntry(BinaryReader br, long endoffset)
        {
            if (br.BaseStream.Position == endoffset || br.BaseStream.Position >= br.BaseStream.Length - 31)
            {
                return 0;
            }
            
            else
            {
                if(br.BaseStream.Position==1024027)
                {
                    Console.WriteLine("here");
                }
                LogEntry item = new LogEntry();
                item.EntryNo = br.ReadUInt32();
                if (item.EntryNo == expectedNr)
                {
                    item.timeStamp = br.ReadUInt32();
                    if (IsSMART)
                    {
                        item.pressure3iX = br.ReadSingle();
                    }
                    else
                    {
                        item.operatingHours = br.ReadUInt32();
                    }
                    item.pressure1 = br.ReadSingle();
                    item.pressure2 = br.ReadSingle();
                    item.frequency = br.ReadUInt16();
                    item.voltage = br.ReadUInt16();
                    item.current = br.ReadUInt16();
                    item.cTemp = br.ReadInt16();
                    item.bTemp = br.ReadInt16();
                    item.pumpState = br.ReadByte();
                    item.crc8 = br.ReadByte();
                    item.valid = true;

                    //invalid time
                    if (item.timeStamp == 0)
                        item.valid = false;
                    else if (Log.Count >= 1 && Log[Log.Count - 1].timeStamp > item.timeStamp)
                    {
                        item.valid = false;
                        item.timeStamp = Log[Log.Count - 1].timeStamp+1;
                    }
                    else
                    {
                        Log.Add(item);
                    }
                    return 1;
                }
                else
                {
                    br.ReadBytes(28);
                    return 1;
                }
            }
        }

        /// <summary>
        /// Parses logFile into Log. It picks the layout from the header, finds the oldest record
        /// with FindFirstNr, and reads the ring in two passes when that record is not the first in
        /// the file. When a sequence log is loaded it then hands over to CreateSLogData, which
        /// plots both logs; otherwise it plots directly with FillGraph.
        /// </summary>
        private void CreateLogData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(logFile));

            

            long offset;
            bool v1000 =false;            

            // The five-byte tag at the start selects the IsSMART layout and leaves IsV1000 as it
            // was; otherwise byte 8 equal to 0x56 selects the two-drive layout.
            if(logFile[0]=='S' && logFile[1]=='M' && logFile[2]=='A' && logFile[3]=='R' && logFile[4]=='T')
            {
                IsSMART = true;
            }
            else
            {
                if (logFile[8] == 0x56)
                {
                    v1000 = true;
                    IsV1000 = true;
                }
                else
                {
                    v1000 = false;
                    IsV1000 = false;
                }
            }


            // expectedNr starts at the oldest record number, and the read loops add one for each
            // record.
            expectedNr = FindFirstNr(br, out offset);

            // FindFirstNr left the stream where its scan stopped, so reading restarts at offset
            // 4091.
            br.BaseStream.Position = 4091;
            Log.Clear();

            if (v1000)
            {
                // The ring is read from the oldest record to the end of the file, then from offset
                // 4091 up to the oldest record. Example: numbers 7, 8, 9, 4, 5, 6 are read as 4,
                // 5, 6 and then 7, 8, 9, with expectedNr running from 4 to 9.
                if (offset != 4091)
                {
                    br.BaseStream.Position = offset;
                    while (readLogEntryV1000(br, br.BaseStream.Length) != 0)
                    {
                        expectedNr++;
                    }
                    br.BaseStream.Position = 4091;
                    while (readLogEntryV1000(br, offset) != 0)
                    {
                        expectedNr++;
                    }
                }
                else
                {
                    while (readLogEntryV1000(br, br.BaseStream.Length) != 0)
                    {
                        expectedNr++;
                    }
                }
            }
            else
            {
                
                if(offset != 4091)
                {
                    br.BaseStream.Position = offset;
                    while (readLogEntry(br, br.BaseStream.Length) != 0)
                    {
                        expectedNr++;
                    }
                    br.BaseStream.Position = 4091;
                    while (readLogEntry(br, offset) != 0)
                    {
                        expectedNr++;
                    }
                }
                else
                {
                    while (readLogEntry(br, br.BaseStream.Length) != 0)
                    {
                        expectedNr++;
                    }
                }
            }
            
            // These are raw Unix seconds; FillGraph later replaces them with time-axis values.
            if (Log.Count > 0)
            {
               
                sliderMin = Log[0].timeStamp;
                sliderMax = Log[Log.Count - 1].timeStamp;
            }

            

            // With a sequence log present, CreateSLogData runs FillGraph itself after sLog is
            // filled, so the event lines and gap checks see the events.
            if (sLogFile != null && sLogFile.Length != 0)
                CreateSLogData(v1000);
            else
            {
                FillGraph(v1000);
                OnPropertyChanged("LogList");
                OnPropertyChanged("SLogList");
            }
            OnPropertyChanged("PlotMargin");
            OnPropertyChanged("PlotWidth");
        }

        
        /// <summary>
        /// Parses sLogFile into sLog in the same ring order as the operating log, after FixFile has
        /// renumbered it. The layout comes from byte 8 of the sequence log: it overrides the
        /// argument and sets IsV1000, which readSLogEntry uses for error records. The chart is
        /// built only if the operating log has records.
        /// </summary>
        private void CreateSLogData(bool v1000)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(sLogFile));
            // The writer wraps the same array, so FixFile's writes are seen by the reader and stay
            // in sLogFile.
            BinaryWriter wr = new BinaryWriter(new MemoryStream(sLogFile));
            FixFile(br, wr);
            long offset;
            if (sLogFile[8] == 0x56)
            {
                v1000 = true;
                IsV1000 = true;
            }
            else
            {
                v1000 = false;
                IsV1000 = false;
            }
            expectedNr = FindFirstNr(br, out offset);
            br.BaseStream.Position = 4091;
            sLog.Clear();

            // The same two-pass ring read as CreateLogData, although after FixFile the offset
            // normally comes back as 4091.
            if (offset != 4091)
            {
                br.BaseStream.Position = offset;
                while (readSLogEntry(br, br.BaseStream.Length) != 0)
                {
                    expectedNr++;
                }
                br.BaseStream.Position = 4091;
                while (readSLogEntry(br, offset) != 0)
                {
                    expectedNr++;
                }
            }
            else
            {
                while (readSLogEntry(br, br.BaseStream.Length) != 0)
                {
                    expectedNr++;
                }
            }
            // Without operating-log records no chart is built, but the event list still fills.
            if (Log != null && Log.Count > 0)
            {
                FillGraph(v1000);
            }
            OnPropertyChanged("LogList");
            OnPropertyChanged("SLogList");

        }

        /// <summary>
        /// Reads one 32-byte event record: the number, the time and the event code, then a 23-byte
        /// body whose layout depends on the code. Every branch reads exactly 23 bytes, padding
        /// included, so the stream stays on record boundaries; unknown codes keep only the common
        /// fields. The return values follow readLogEntry.
        /// </summary>
        private int readSLogEntry(BinaryReader br, long endoffset)
        {
            if (br.BaseStream.Position == endoffset || br.BaseStream.Position >= br.BaseStream.Length - 31)
            {
                return 0;
            }
            else
            {
                ELOG item = new ELOG();
                item.ulIndexNo = br.ReadUInt32();
                if (item.ulIndexNo == expectedNr)
                {
                    item.ulTime = br.ReadUInt32();
                    item.ucEvent = br.ReadByte();
                    if(IsV1000)
                    {
                        item.v1000 = true;
                    }


                    switch (item.ucEvent)
                    {
                        case LOG_EVT_PERROR:
                            // Error body: one pad byte, the parameter number, two 32-bit
                            // parameters and 12 bytes of padding.
                            br.ReadBytes(1);
                            if(IsV1000)
                            {
                                item.usParameterNo = br.ReadUInt16();
                                // In the two-drive layout, the top two bits of the parameter
                                // number name the drive: 10 gives " WH" and 01 gives " DV", and
                                // the lower 14 bits are kept as the number. Example: 0x8123
                                // becomes 0x0123 (291) with " WH". Values with 00 or 11 in the top
                                // bits stay unchanged and get no tag.
                                if((item.usParameterNo & 0b1100000000000000)==0b1000000000000000)
                                {
                                    item.usParameterNo = (UInt16)(item.usParameterNo & 0b0011111111111111);
                                    item.pumpid = " WH";
                                }
                                else if((item.usParameterNo & 0b1100000000000000) == 0b0100000000000000)
                                {
                                    item.usParameterNo = (UInt16)(item.usParameterNo & 0b0011111111111111);
                                    item.pumpid = " DV";
                                }
                            }
                            else
                            {
                                item.usParameterNo = br.ReadUInt16();
                            }
                            item.ulParameter1 = br.ReadUInt32();
                            item.ulParameter2 = br.ReadUInt32();
                            br.ReadBytes(12);
                            sLog.Add(item);
                            return 1;
                        // Same body layout as the error record, without the drive tag.
                        case LOG_EVT_CLKSET:
                            br.ReadBytes(1);
                            item.usParameterNo = br.ReadUInt16();
                            item.ulParameter1 = br.ReadUInt32();
                            item.ulParameter2 = br.ReadUInt32();
                            br.ReadBytes(12);
                            sLog.Add(item);
                            return 1;
                        // These three codes share one body that holds the device configuration,
                        // and ELOGS1 carries it.
                        case LOG_EVT_PWRON:
                        case LOG_EVT_PARCHG:
                        case LOG_EVT_RESTOREFD:
                            ELOGS1 itemr1 = new ELOGS1();
                            itemr1.ulIndexNo = item.ulIndexNo;
                            itemr1.ulTime = item.ulTime;
                            itemr1.ucEvent = item.ucEvent;
                            br.ReadBytes(1);
                            itemr1.usP1_ConvType = br.ReadUInt16();
                            itemr1.usP2_SoftVer = br.ReadUInt16();
                            itemr1.usP23_PumpType = br.ReadUInt16();
                            itemr1.ucP249_GeneratorMode = br.ReadByte();
                            itemr1.ucI6_ControlHir = br.ReadByte();
                            itemr1.usI247_FreqPfVOn = br.ReadUInt16();
                            itemr1.usI248_FreqPfVOff = br.ReadUInt16();
                            itemr1.usI601_GaugeHeadType[0] = br.ReadUInt16();
                            itemr1.usI601_GaugeHeadType[1] = br.ReadUInt16();
                            itemr1.ulP184_COpHours = br.ReadUInt32();
                            itemr1.ucPumpState = br.ReadByte();
                            itemr1.ucBCS = br.ReadByte();
                            // getParChanges runs before this record is added, so its backward
                            // search finds the previous configuration record, not this one.
                            if (itemr1.ucEvent == LOG_EVT_PARCHG)
                            {
                                getParChanges(itemr1);
                            }
                            sLog.Add(itemr1);
                            return 1;
                        // The serial-record bodies carry raw bytes: 11 or 18 bytes of data,
                        // padding up to 21 bytes, then the state and one last byte.
                        case LOG_EVT_SERIAL1:
                            ELOGS2 itemr2 = new ELOGS2();
                            itemr2.ulIndexNo = item.ulIndexNo;
                            itemr2.ulTime = item.ulTime;
                            itemr2.ucEvent = item.ucEvent;
                            itemr2.SerialNumber = br.ReadBytes(11);
                            br.ReadBytes(10);
                            itemr2.ucPumpState = br.ReadByte();
                            itemr2.ucBCS = br.ReadByte();
                            sLog.Add(itemr2);
                            return 1;
                        case LOG_EVT_SERIAL2:
                            ELOGS3 itemr3 = new ELOGS3();
                            itemr3.ulIndexNo = item.ulIndexNo;
                            itemr3.ulTime = item.ulTime;
                            itemr3.ucEvent = item.ucEvent;
                            itemr3.PartNumber = br.ReadBytes(18);
                            br.ReadBytes(3);
                            itemr3.ucPumpState = br.ReadByte();
                            itemr3.ucBCS = br.ReadByte();
                            sLog.Add(itemr3);
                            return 1;
                        case LOG_EVT_SERIAL3:
                            ELOGS4 itemr4 = new ELOGS4();
                            itemr4.ulIndexNo = item.ulIndexNo;
                            itemr4.ulTime = item.ulTime;
                            itemr4.ucEvent = item.ucEvent;
                            itemr4.SerialNumberBytes = br.ReadBytes(18);
                            br.ReadBytes(3);
                            itemr4.ucPumpState = br.ReadByte();
                            itemr4.ucBCS = br.ReadByte();
                            sLog.Add(itemr4);
                            return 1;
                        case LOG_EVT_SERIAL4:
                            ELOGS5 itemr5 = new ELOGS5();
                            itemr5.ulIndexNo = item.ulIndexNo;
                            itemr5.ulTime = item.ulTime;
                            itemr5.ucEvent = item.ucEvent;
                            itemr5.usP350 = br.ReadBytes(18);
                            br.ReadBytes(3);
                            itemr5.ucPumpState = br.ReadByte();
                            itemr5.ucBCS = br.ReadByte();
                            sLog.Add(itemr5);
                            return 1;
                        // Unknown codes skip the whole 23-byte body.
                        default:
                            br.ReadBytes(23);
                            sLog.Add(item);
                            return 1;
                    }
                }
                else
                {
                    br.ReadBytes(28);
                    return 1;
                }
            }
        }

        /// <summary>
        /// Compares a parameter-change record with the most recent earlier record of code 0, 3 or
        /// 9, and appends one sentence per differing field to changedPars. If the text is still
        /// empty afterwards, it is set to a fixed note. Without an earlier record of those codes
        /// nothing is written. Example: control hierarchy 0 followed by 2 adds "Control hierarchy
        /// changed from Display to ETH-Remote ".
        /// </summary>
        private void getParChanges(ELOGS1 sle1)
        {
            for(int i=sLog.Count-1;i>=0;i--)
            {
                byte ev = sLog[i].ucEvent;
                if(ev==LOG_EVT_PWRON || ev==LOG_EVT_PARCHG || ev==LOG_EVT_RESTOREFD)
                {
                    ELOGS1 sl = sLog[i] as ELOGS1;
                    if (sl.usP1_ConvType != sle1.usP1_ConvType)
                    {
                        // Converter and pump types are shown as names through getConvText and
                        // getPumpText; the other fields are shown as raw numbers.
                        sle1.changedPars += "Converter type changed from " + getConvText(sl.usP1_ConvType) + " to " + getConvText(sle1.usP1_ConvType) + " ";
                    }
                    if (sl.usP2_SoftVer != sle1.usP2_SoftVer)
                    {
                        sle1.changedPars += "Software version changed from " + sl.usP2_SoftVer + " to " + (sle1.usP2_SoftVer) + " ";
                    }
                    if (sl.usP23_PumpType != sle1.usP23_PumpType)
                    {
                        sle1.changedPars += "Pump type changed from " + getPumpText(sl.usP23_PumpType) + " to " + getPumpText(sle1.usP23_PumpType) + " ";
                    }
                    if (sl.ucP249_GeneratorMode != sle1.ucP249_GeneratorMode)
                    {
                        sle1.changedPars += "Generator mode " + sl.ucP249_GeneratorMode + " to " + (sle1.ucP249_GeneratorMode) + " ";
                    }
                    if (sl.ucI6_ControlHir != sle1.ucI6_ControlHir)
                    {
                        sle1.changedPars += "Control hierarchy changed from " + cHiera[sl.ucI6_ControlHir] + " to " + cHiera[sle1.ucI6_ControlHir] + " ";
                    }
                    if (sl.usI247_FreqPfVOn != sle1.usI247_FreqPfVOn)
                    {
                        sle1.changedPars += "Vent on frequency changed from " + sl.usI247_FreqPfVOn + " to " + (sle1.usI247_FreqPfVOn) + " ";
                    }
                    if (sl.usI248_FreqPfVOff != sle1.usI248_FreqPfVOff)
                    {
                        sle1.changedPars += "Vent off frequency changed from " + sl.usI248_FreqPfVOff + " to " + (sle1.usI248_FreqPfVOff) + " ";
                    }
                    if (sl.usI601_GaugeHeadType[0] != sle1.usI601_GaugeHeadType[0])
                    {
                        sle1.changedPars += "Gauge 1 type changed from " + sl.usI601_GaugeHeadType[0] + " to " + (sle1.usI601_GaugeHeadType[0]) + " ";
                    }
                    if (sl.usI601_GaugeHeadType[1] != sle1.usI601_GaugeHeadType[1])
                    {
                        sle1.changedPars += "Gauge 2 type changed from " + sl.usI601_GaugeHeadType[1] + " to " + (sle1.usI601_GaugeHeadType[1]) + " ";
                    }
                    if (sle1.changedPars == "")
                    {
                        sle1.changedPars = "Nothing was changed. Parameters saved!";
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Event codes read from the byte at offset 8 of each sequence record.
        /// </summary>
        private const int LOG_EVT_PWRON = 0;
        private const int LOG_EVT_CONNECT = 1;
        private const int LOG_EVT_PERROR = 2;
        private const int LOG_EVT_PARCHG = 3;
        private const int LOG_EVT_CYCLE = 4;
        private const int LOG_EVT_SERIAL1 = 5;
        private const int LOG_EVT_SERIAL2 = 6;
        private const int LOG_EVT_SERIAL3 = 7;
        private const int LOG_EVT_CLKSET = 8;
        private const int LOG_EVT_RESTOREFD = 9;
        private const int LOG_EVT_SERIAL4 = 10;

        public string LowerValue
        {
            get
            {
                return lVal;
            }
        }
        public string UpperValue
        {
            get
            {
                return uVal;
            }
        }

        /// <summary>
        /// Rebuilds the chart from Log and sLog: new axes, new series for the chosen layout,
        /// refilled point lists, one vertical line per event and NaN breaks at gaps. It then sets
        /// the time range, slider bounds and span list, draws through UpdateGraph and attaches the
        /// plot handlers. It reads Log[0], so it needs at least one operating-log record.
        /// </summary>
        private void FillGraph(bool v1000)
        {
            _plot.Axes.Clear();
            _plot.Series.Clear();

            // Series without a YAxisKey fall on the first vertical axis, index 1.
            _plot.Axes.Add(new DateTimeAxis());
            _plot.Axes.Add(new LinearAxis());
            _plot.LegendPlacement = LegendPlacement.Outside;
            _plot.Axes.Add(new LogarithmicAxis());
            _plot.Axes.Add(new LinearAxis());

            // One day, until CurrentTimeItem picks a span.
            _plot.Axes[0].MaximumRange = 1;

            _plot.Axes[2].Position = AxisPosition.Right;
            // Pressures outside 1e-10 to 1e6 are cut off; the axis key "pAx" ties the pressure
            // series to it.
            _plot.Axes[2].AbsoluteMinimum = Double.Parse("1.0e-10", System.Globalization.CultureInfo.InvariantCulture);
            _plot.Axes[2].AbsoluteMaximum = Double.Parse("1.0e+06", System.Globalization.CultureInfo.InvariantCulture);
            _plot.Axes[2].Key = "pAx";

            _plot.Axes[3].Position = AxisPosition.Left;
            _plot.Axes[3].AbsoluteMinimum = 0;
            // Tier 1 puts the frequency axis outside axis 1 on the left, 20 apart; PlotMargin adds
            // both widths.
            _plot.Axes[3].PositionTier = 1;
            _plot.Axes[3].AxisDistance = 20;
            _plot.Axes[3].AxislineStyle = LineStyle.Solid;
            _plot.Axes[3].Key = "fAx";

            if (!v1000)
            {
                freq = new LineSeries();
                freq.Title = "Frequency";
                // The tracker shows the series title, then the x axis title and value, then the y
                // axis title and value.
                freq.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                freq.CanTrackerInterpolatePoints = true;
                freq.BrokenLineStyle = LineStyle.Dash;
                freq.YAxisKey = "fAx";
                freq.Color = OxyColors.Red;
                // No interpolation, so frequency is drawn as straight segments between samples.
                freq.InterpolationAlgorithm = null;

                voltage = new LineSeries();
                voltage.Title = "Voltage";
                voltage.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                voltage.CanTrackerInterpolatePoints = true;
                voltage.BrokenLineStyle = LineStyle.Dash;
                voltage.Color = OxyColors.Green;

                current = new LineSeries();
                current.Title = "Current";
                current.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                current.CanTrackerInterpolatePoints = true;
                current.BrokenLineStyle = LineStyle.Dash;
                current.Color = OxyColors.Yellow;

                pressure1 = new LineSeries();
                pressure1.Title = "Pressure 1";
                pressure1.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                pressure1.BrokenLineStyle = LineStyle.Dash;
                pressure1.Color = OxyColors.DarkOrange;
                pressure1.YAxisKey = "pAx";

                pressure2 = new LineSeries();
                pressure2.Title = "Pressure 2";
                pressure2.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                pressure2.BrokenLineStyle = LineStyle.Dash;
                pressure2.Color = OxyColors.DarkMagenta;
                pressure2.YAxisKey = "pAx";

                pressure3 = new LineSeries();
                pressure3.Title = "Pressure 3";
                pressure3.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                pressure3.BrokenLineStyle = LineStyle.Dash;
                pressure3.Color = OxyColors.DarkSalmon;
                pressure3.YAxisKey = "pAx";

                cTemp = new LineSeries();
                cTemp.Title = "Converter Temperature";
                cTemp.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                cTemp.CanTrackerInterpolatePoints = true;
                cTemp.BrokenLineStyle = LineStyle.Dash;
                cTemp.Color = OxyColors.Firebrick;

                bTemp = new LineSeries();
                bTemp.Title = "Bearing Temperature";
                bTemp.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                bTemp.CanTrackerInterpolatePoints = true;
                bTemp.BrokenLineStyle = LineStyle.Dash;
                bTemp.Color = OxyColors.DarkSeaGreen;

                // The point lists are shared fields, so they are cleared before refilling.
                freqp.Clear();
                currp.Clear();
                voltp.Clear();
                ctempp.Clear();
                btempp.Clear();
                press1p.Clear();
                press2p.Clear();
                press3p.Clear();

            }
            else
            {
                dryFreq = new LineSeries();
                dryFreq.Title = "Dryvac Frequency";
                dryFreq.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                dryFreq.CanTrackerInterpolatePoints = true;
                dryFreq.BrokenLineStyle = LineStyle.Dash;
                dryFreq.YAxisKey = "fAx";
                dryFreq.Color = OxyColor.FromRgb(108, 208, 113);
                dryFreq.InterpolationAlgorithm = null;

                ruFreq = new LineSeries();
                ruFreq.Title = "Ruvac Frequency";
                ruFreq.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                ruFreq.CanTrackerInterpolatePoints = true;
                ruFreq.BrokenLineStyle = LineStyle.Dash;
                ruFreq.YAxisKey = "fAx";
                ruFreq.Color = fromCssColor("#A7E3AA");
                ruFreq.InterpolationAlgorithm = null;

                dryCurrent = new LineSeries();
                dryCurrent.Title = "Dryvac Current";
                dryCurrent.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                dryCurrent.CanTrackerInterpolatePoints = true;
                dryCurrent.BrokenLineStyle = LineStyle.Dash;
                dryCurrent.Color = fromCssColor("#FFDC0D");

                ruCurrent = new LineSeries();
                ruCurrent.Title = "Ruvac Current";
                ruCurrent.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                ruCurrent.CanTrackerInterpolatePoints = true;
                ruCurrent.BrokenLineStyle = LineStyle.Dash;
                ruCurrent.Color = fromCssColor("#FFF19E");

                pressure1 = new LineSeries();
                pressure1.Title = "Pressure 1";
                pressure1.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                pressure1.BrokenLineStyle = LineStyle.Dash;
                pressure1.Color = fromCssColor("#CB0BD8");
                pressure1.YAxisKey = "pAx";

                pressure2 = new LineSeries();
                pressure2.Title = "Pressure 2";
                pressure2.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                pressure2.BrokenLineStyle = LineStyle.Dash;
                pressure2.Color = fromCssColor("#EA9DEF");
                pressure2.YAxisKey = "pAx";

                dryTemp = new LineSeries();
                dryTemp.Title = "Dryvac Temperature";
                dryTemp.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                dryTemp.CanTrackerInterpolatePoints = true;
                dryTemp.BrokenLineStyle = LineStyle.Dash;
                dryTemp.Color = fromCssColor("#3B7E82");

                ruTemp = new LineSeries();
                ruTemp.Title = "Ruvac Temperature";
                ruTemp.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                ruTemp.CanTrackerInterpolatePoints = true;
                ruTemp.BrokenLineStyle = LineStyle.Dash;
                ruTemp.Color = fromCssColor("#72B9BE");

                dryPower = new LineSeries();
                dryPower.Title = "Dryvac Power";
                dryPower.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                dryPower.CanTrackerInterpolatePoints = true;
                dryPower.BrokenLineStyle = LineStyle.Dash;
                dryPower.Color = fromCssColor("#F15A24");

                ruPower = new LineSeries();
                ruPower.Title = "Ruvac Power";
                ruPower.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                ruPower.CanTrackerInterpolatePoints = true;
                ruPower.BrokenLineStyle = LineStyle.Dash;
                ruPower.Color = fromCssColor("#F9BDA2");

                combinedPower = new LineSeries();
                combinedPower.Title = "Combined Power";
                combinedPower.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
                combinedPower.CanTrackerInterpolatePoints = true;
                combinedPower.BrokenLineStyle = LineStyle.Dash;
                combinedPower.Color = fromCssColor("#AA1700");

                dryFreqp.Clear();
                dryCurrentp.Clear();
                dryPowerp.Clear();
                dryTempp.Clear();
                ruFreqp.Clear();
                ruCurrentp.Clear();
                ruPowerp.Clear();
                ruTempp.Clear();
                combinedPowerp.Clear();
                press1p.Clear();
                press2p.Clear();
                press3p.Clear();
            }
            // One vertical line per event at its time; serial-number events get none. A left click
            // on a line moves its text between positions 1 and 1.1, at most once per half second
            // through block and blockTimer.
            annos = new List<Annotation>();
            ELOGS1 startp = null;
            
            foreach (ELOG l in sLog)
            {
                LineAnnotation vLine = new LineAnnotation();
                vLine.StrokeThickness = 2;
                vLine.FontWeight = 20;
                vLine.Type = LineAnnotationType.Vertical;
                vLine.X = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.ulTime));
                vLine.TextPadding = 50;
                vLine.TextLinePosition = 1.1;
                vLine.MouseDown += (s, e) => {
                    if(e.ChangedButton != OxyMouseButton.Left)
                        return;
                    
                    if(!block)
                    {
                        block = true;
                        blockTimer.Start();
                    }
                    else
                    {
                        return;
                    }
                    // 1.1 is the starting position; each accepted click swaps it with 1.
                    if((s as LineAnnotation).TextLinePosition==1)
                    {                        
                        (s as LineAnnotation).TextLinePosition = 1.1;
                    }
                    else
                    {
                        (s as LineAnnotation).TextLinePosition = 1;
                    }
                    _plot.InvalidatePlot(true);
                };
                switch (l.ucEvent)
                {
                    case LOG_EVT_PWRON:
                        vLine.Color = OxyColors.Green;
                        vLine.ToolTip = vLine.Text = (l as ELOGS1).Desc;

                        // A power-on whose converter type differs from the previous power-on is
                        // drawn thick and orange-red, with a note in front of its text.
                        if (l.ucEvent == LOG_EVT_PWRON)
                        {
                            if (startp == null)
                                startp = l as ELOGS1;
                            else
                            {
                                if (startp.usP1_ConvType != (l as ELOGS1).usP1_ConvType)
                                {
                                    vLine.Color = OxyColors.OrangeRed;
                                    vLine.StrokeThickness = 5;
                                    vLine.ToolTip = vLine.Text = "Converter changed!  " + vLine.Text;
                                }
                                startp = l as ELOGS1;
                            }
                        }
                        break;
                    case LOG_EVT_PARCHG:
                        vLine.Color = OxyColors.Gray;
                        vLine.ToolTip = vLine.Text = (l as ELOGS1).Desc;
                        break;
                    case LOG_EVT_RESTOREFD:
                        vLine.Color = OxyColors.Blue;
                        vLine.ToolTip = vLine.Text = (l as ELOGS1).Desc;
                        break;
                    case LOG_EVT_PERROR:
                        vLine.Color = OxyColors.Red;
                        vLine.ToolTip = vLine.Text = l.Desc;
                        break;
                    case LOG_EVT_CLKSET:
                        vLine.Color = OxyColors.Gray;
                        vLine.ToolTip = vLine.Text = l.Desc;
                        break;
                    case LOG_EVT_SERIAL1:
                    case LOG_EVT_SERIAL2:
                    case LOG_EVT_SERIAL3:
                    case LOG_EVT_SERIAL4:
                        // continue skips the annos.Add below. Other codes without a case still get
                        // a line, with the default colour and no text.
                        continue;
                }
                annos.Add(vLine);
            }
            // Timestamp of the last valid record; gaps and invalid-record breaks are measured from
            // it.
            uint plast = 0;

            foreach (LogEntry l in Log)
            {
                if (plast == 0)
                {
                    plast = l.timeStamp;
                }

                // More than 900 seconds since the last valid record counts as a gap. Without
                // events, every such gap breaks the lines; with events, only when checkForGap
                // returns a value above zero. Example: records at 1000 and 2000 differ by 1000,
                // which is over 900.
                if(l.timeStamp - plast > 900)
                {
                    uint gr=0;

                    if (sLog != null && sLog.Count > 0)
                        gr = checkForGap(l.timeStamp);
                    else
                        gr=1;

                    if (gr>0)
                    {
                        if (!v1000)
                        {
                            // A NaN point stops the line there, so the plot shows a break instead
                            // of a straight line across the gap.
                            freqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            currp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            voltp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            ctempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            btempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));

                            press1p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            press2p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            press3p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                        }
                        else
                        {
                            dryFreqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            dryCurrentp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            dryPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            dryTempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            ruFreqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            ruCurrentp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            ruPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            ruTempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            combinedPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            press1p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                            press2p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));

                        }
                    }


                }

                // An invalid record adds NaN to both series sets and adds no values. The
                // single-drive points sit one second after the last valid record, and the
                // two-drive points one second after this record.
                if (!(l.valid))
                {
                    freqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(plast + 1)), Double.NaN));
                    currp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(plast + 1)), Double.NaN));
                    voltp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(plast + 1)), Double.NaN));
                    ctempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(plast + 1)), Double.NaN));
                    btempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(plast + 1)), Double.NaN));
                    press1p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(plast + 1)), Double.NaN));
                    press2p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(plast + 1)), Double.NaN));
                    press3p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(plast + 1)), Double.NaN));

                    dryFreqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    dryCurrentp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    dryPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    dryTempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    ruFreqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    ruCurrentp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    ruPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    ruTempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    combinedPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), Double.NaN));
                    continue;
                }

                else
                {
                    
                    // Only a valid record moves plast, so an invalid one does not restart the gap
                    // measurement.
                    plast = l.timeStamp;
                    if (!v1000)
                    {
                        freqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), l.frequency));
                        // Current and voltage are stored in tenths: a raw 153 plots as 15.3.
                        currp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), (double)l.current / 10));
                        voltp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), (double)l.voltage / 10));
                        ctempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), l.cTemp));
                        btempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), l.bTemp));

                    } else
                    {
                        // Two-drive points are placed one second after the record time.
                        dryFreqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.dryFreq));
                        dryCurrentp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.dryCurrent));
                        dryPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.dryPower));
                        dryTempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.dryTemp));
                        ruFreqp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.ruFreq));
                        ruCurrentp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.ruCurrent));
                        ruPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.ruPower));
                        ruTempp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.ruTemp));
                        // Example: dryPower 1.2 and ruPower 0.8 plot as 2.0.
                        combinedPowerp.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp + 1)), l.dryPower+l.ruPower));
                    }
                    // Zero pressure is plotted as NaN, since a logarithmic axis has no place for
                    // zero.
                    if (l.pressure1 == 0)
                    {
                        press1p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), Double.NaN));
                    }
                    else
                        press1p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), l.pressure1));

                    if (l.pressure2 == 0)
                    {
                        press2p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), Double.NaN));
                    }
                    else
                        press2p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), l.pressure2));

                    if (l.pressure3iX == 0)
                    {
                        press3p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), Double.NaN));
                    }
                    else
                        press3p.Add(new DataPoint(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(l.timeStamp)), l.pressure3iX));




                }

            }            

            // Only the current layout's series get the refilled lists; pressure1 and pressure2 are
            // used by both layouts.
            if (!v1000)
            {
                freq.ItemsSource = freqp;
                current.ItemsSource = currp;
                voltage.ItemsSource = voltp;
                cTemp.ItemsSource = ctempp;
                bTemp.ItemsSource = btempp;
                pressure1.ItemsSource = press1p;
                pressure2.ItemsSource = press2p;
                pressure3.ItemsSource = press3p;
            }

            else
            {
                dryFreq.ItemsSource = dryFreqp;
                dryCurrent.ItemsSource = dryCurrentp;
                dryPower.ItemsSource = dryPowerp;
                dryTemp.ItemsSource = dryTempp;
                ruFreq.ItemsSource = ruFreqp;
                ruCurrent.ItemsSource = ruCurrentp;
                ruPower.ItemsSource = ruPowerp;
                combinedPower.ItemsSource = combinedPowerp;
                ruTemp.ItemsSource = ruTempp;
                pressure1.ItemsSource = press1p;
                pressure2.ItemsSource = press2p;
            }


            // The time axis cannot be panned past the first and last records. With a single
            // record, the range is that record's second plus one.
            if (Log.Count > 1)
            {
                _plot.Axes[0].AbsoluteMinimum = Math.Min(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[0].timeStamp)),
                DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[Log.Count - 1].timeStamp)));
                _plot.Axes[0].AbsoluteMaximum = Math.Max(DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[0].timeStamp)),
                DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[Log.Count - 1].timeStamp)));
                sliderMax = sliderHigh = _plot.Axes[0].AbsoluteMaximum;
            }
            else
            {
                _plot.Axes[0].AbsoluteMinimum = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[0].timeStamp));
                _plot.Axes[0].AbsoluteMaximum = DateTimeAxis.ToDouble(UnixTimeStampToDateTime(Log[0].timeStamp + 1));
                sliderMax = sliderHigh = _plot.Axes[0].AbsoluteMaximum;
            }
            // The slider track and window start at the full range; fnSetTimeCombo then narrows the
            // window to the preselected span.
            sliderMin = sliderLow = _plot.Axes[0].AbsoluteMinimum;
            fnSetTimeCombo();

            UpdateGraph(IsV1000);
            // The value and frequency axes can be panned only one unit beyond the data extent they
            // hold.
            _plot.Axes[1].AbsoluteMaximum = _plot.Axes[1].DataMaximum + 1;
            _plot.Axes[1].AbsoluteMinimum = _plot.Axes[1].DataMinimum - 1;

            _plot.Axes[3].AbsoluteMaximum = _plot.Axes[3].DataMaximum + 1;
            _plot.Axes[3].AbsoluteMinimum = _plot.Axes[3].DataMinimum - 1;

            OnPropertyChanged("sliderLow");
            OnPropertyChanged("sliderHigh");            
            // Handlers are attached on every FillGraph call. The model outlives the calls, so its
            // handlers are removed first; the time axis is new each time.
            _plot.Updating -= _plot_Updating;
            _plot.Updating += _plot_Updating;
            _plot.Axes[0].AxisChanged += OxyData_AxisChanged;
            ChartModel.MouseUp -= ChartModel_MouseUp;
            ChartModel.MouseUp += ChartModel_MouseUp;
            // A new 100 ms timer on each call; its first tick republishes the plot margins and
            // stops it.
            dtimer = new DispatcherTimer();
            dtimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dtimer.Tick += Dtimer_Tick;
            dtimer.Start();
            OnPropertyChanged("IsSliderVisible");
        }

        private void DiscoveryTimer_Tick(object sender, EventArgs e)
        {
            discovery.SendDiscoveryPacket();
        }

        /// <summary>
        /// Lists every span shorter than the loaded time range, longest first, and preselects the
        /// longest of 1 Day, 12 Hours and 1 Hour that made the list. Example: ten days, 864000
        /// seconds, lists 1 Week, 1 Day, 12 Hours and 1 Hour and preselects 1 Day. A range of one
        /// hour or less lists nothing and selects nothing.
        /// </summary>
        private void fnSetTimeCombo()
        {
            timePoints.Clear();
            // The plotted span in seconds. A span of 2 days is 172800, which enables "1 Day", "12
            // Hours" and "1 Hour".
            Int64 secondsPlotted = (DateTimeAxis.ToDateTime(_plot.Axes[0].AbsoluteMaximum).Ticks - DateTimeAxis.ToDateTime(_plot.Axes[0].AbsoluteMinimum).Ticks) / TimeSpan.TicksPerSecond;
            if (secondsPlotted > 60*60*24*365 )
            {
                timePoints.Add(new ComboBoxItem() { Content = "1 Year" });
            }
            if (secondsPlotted > 60*60*24*182 )
            {
                timePoints.Add(new ComboBoxItem() { Content = "6 Months" });
            }
            if (secondsPlotted > 60 * 60 * 24 * 7 * 4)
            {
                timePoints.Add(new ComboBoxItem() { Content = "1 Month" });
            }
            if (secondsPlotted > 60 * 60 * 24 * 7)
            {
                timePoints.Add(new ComboBoxItem() { Content = "1 Week" });
            }
            if (secondsPlotted > 60 * 60 * 24 )
            {
                timePoints.Add(new ComboBoxItem() { Content = "1 Day" });
            }
            if (secondsPlotted > 60 * 60 * 12 )
            {
                timePoints.Add(new ComboBoxItem() { Content = "12 Hours" });
            }
            if (secondsPlotted > 60 * 60 )
            {
                timePoints.Add(new ComboBoxItem() { Content = "1 Hour" });
            }

            OnPropertyChanged("TimeComboItems");
            // Selecting through the property applies the span to the axis and the sliders.
            foreach (ComboBoxItem c in timePoints)
                if (c.Content.ToString() == "1 Day")
                {
                    this.CurrentTimeItem = c;
                    OnPropertyChanged("CurrentTimeItem");
                    return;
                }

                else if (c.Content.ToString() == "12 Hours")
                {
                    this.CurrentTimeItem = c;
                    OnPropertyChanged("CurrentTimeItem");
                    return;
                }

                else if (c.Content.ToString() == "1 Hour")
                {
                    this.CurrentTimeItem = c;
                    OnPropertyChanged("CurrentTimeItem");
                    return;
                }



        }

        /// <summary>
        /// Runs once per start. _plot_Updating restarts it after each plot update.
        /// </summary>
        private void Dtimer_Tick(object sender, EventArgs e)
        {

            OnPropertyChanged("PlotMargin");
            OnPropertyChanged("PlotWidth");
            dtimer.Stop();
        }

        /// <summary>
        /// Each plot update republishes the slider values and restarts dtimer, so the margins are
        /// read again 100 ms later.
        /// </summary>
        private void _plot_Updating(object sender, EventArgs e)
        {
            OnPropertyChanged("sliderLow");
            OnPropertyChanged("sliderHigh");
            dtimer.Start();
        }

        /// <summary>
        /// Turns "#RRGGBB" text into an opaque colour: "#A7E3AA" gives 167, 227, 170. It needs six
        /// hex digits after the '#'.
        /// </summary>
        public OxyColor fromCssColor(string color)
        {
            color = color.Replace("#", "");
            char[] chars = color.ToCharArray();
            string r = chars[0].ToString() + chars[1].ToString();
            string g = chars[2].ToString() + chars[3].ToString();
            string b = chars[4].ToString() + chars[5].ToString();

            return OxyColor.FromRgb(Convert.ToByte(r, 16), Convert.ToByte(g, 16), Convert.ToByte(b, 16));
        }

        List<Int32> HandleGaps()
        {
            UInt32 last = 0;
            UInt32 lastl = 0;
            List<int> gaps = new List<int>();
            for (int i = 0; i < sLog.Count; i++)
            {
                if (lastl == 0 && sLog[i].ucEvent == LOG_EVT_PWRON)
                {
                    lastl = sLog[i].ulTime;
                }
                else if (last == 0 && sLog[i].ucEvent == LOG_EVT_PWRON)
                {
                    last = sLog[i].ulTime;
                    if (last - lastl > 30)
                    {
                        gaps.Add((int)last - 1);
                    }
                        
                    lastl = 0;
                    last = 0;
                }
 
            }
            return gaps;
        }


        /// <summary>
        /// Looks for a power cycle around a gap. It finds the last power-on event at or before time
        /// l, then the power-on before that, then the last record between the two, and returns last
        /// + earlier − recordTime. Example: power-ons at 1000 and 5000, l = 6000 and a record at
        /// 4000 return 5000 + 1000 − 4000 = 2000. It returns 0 when no power-on or no such record
        /// is found, and it scans both lists from the end down to index 1.
        /// </summary>
        private uint checkForGap(uint l)
        {
            uint last = 0;
            uint lastl = 0;

            if(sLog.Count>0)
            {
                for(int i=sLog.Count-1;i>0;i--)
                {
                    if(sLog[i].ulTime<=l)
                    {
                        if (sLog[i].ucEvent == LOG_EVT_PWRON)
                        {
                            last = sLog[i].ulTime;
                            lastl = (uint)i;
                            break;
                        }
                            
                    }
                }
                if (last == 0)
                {
                    return 0;
                }

                for (int i = (int)lastl; i > 0; i--)
                {
                    if (sLog[i].ulTime < last)
                    {
                        if (sLog[i].ucEvent == LOG_EVT_PWRON)
                        {
                            lastl = sLog[i].ulTime;
                            break;
                        }
                            

                    }
                }
                for (int i = Log.Count-1; i > 0; i--)
                {
                    if (Log[i].timeStamp < last)
                    {
                        if (Log[i].timeStamp > lastl)
                        {
                            return last+lastl - Log[i].timeStamp;
                        }
                    }
                }
            }
                                    
            return 0;
        }

        /// <summary>
        /// On a double-click, takes the hit point's index, rounded, as the operating-log row,
        /// selects it and switches to the list view.
        /// </summary>
        private void Series_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            Console.WriteLine("Start " + e.ClickCount);
            if (e.ClickCount == 2)
            {
                ClogSelIndex = (int)Math.Round(e.HitTestResult.Index);
                ListChecked = true;
            }
            Console.WriteLine("Stop " + lastindex);
        }

        /// <summary>
        /// Resets lastindex and switches the timer off, so each start gives one tick.
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            lastindex = -1;
            aTimer.Enabled = false;

        }

        private void ChartModel_MouseUp(object sender, OxyMouseEventArgs e)
        {
        }

        /// <summary>
        /// Copies a user's pan or zoom of the time axis into the slider fields, bypassing the
        /// slider setters, then notifies. A view wider than MaximumRange is shown on the sliders as
        /// the last MaximumRange before its right end: with a one-day range, a view of 10.0 to 12.5
        /// gives 11.5 to 12.5. A view exactly MaximumRange wide leaves the sliders as they are.
        /// </summary>
        private void OxyData_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            
            if (!blockUpdate)
            {                
                byAxis = true;
                if(_plot.Axes[0].ActualMaximum - _plot.Axes[0].ActualMinimum >_plot.Axes[0].MaximumRange)
                {
                    _sliderHigh = _plot.Axes[0].ActualMaximum;
                    _sliderLow = _plot.Axes[0].ActualMaximum - _plot.Axes[0].MaximumRange;
                }
                else
                {
                    if(_plot.Axes[0].ActualMaximum-_plot.Axes[0].ActualMinimum== _plot.Axes[0].MaximumRange)
                    {
                        byAxis = false;
                        return;
                    }
                    _sliderHigh = _plot.Axes[0].ActualMaximum;
                    _sliderLow = _plot.Axes[0].ActualMinimum;
                }
                OnPropertyChanged("sliderLow");
                OnPropertyChanged("sliderHigh");
                

                Console.WriteLine(_plot.Axes[0].ActualMaximum - _plot.Axes[0].ActualMinimum);
                byAxis = false;
            }
        }

        /// <summary>
        /// Reads the value as seconds after the Unix epoch in UTC; 86400 gives exactly one day
        /// after it.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        //  Returns Universal Time
        {

            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToUniversalTime();
            return dtDateTime;

        }

        /// <summary>
        /// Seconds between dt and the epoch, truncated to whole seconds. Subtract ignores Kind, so
        /// dt is taken as given.
        /// </summary>
        public static uint DateTimeToUnix(DateTime dt)
        {
            return (uint)(dt.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;

        }

        /// <summary>
        /// Rebuilds the visible chart from the checkbox state. It clears the series and
        /// annotations, hides axes 1 to 3, then adds each checked series of the current layout and
        /// the pressure series. Only the axes in use get a title and are shown. Event lines are
        /// re-added if enabled, and the plot is invalidated. Before any FillGraph it returns right
        /// after the clear.
        /// </summary>
        private void UpdateGraph(bool v1000)
        {
            _plot.Series.Clear();
            _plot.Annotations.Clear();
            if (_plot.Axes.Count == 0)
                return;
            _plot.Axes[2].Title = "";
            _plot.Axes[1].Title = "";
            _plot.Axes[3].Title = "";
            _plot.Axes[1].IsAxisVisible = false;
            _plot.Axes[2].IsAxisVisible = false;
            _plot.Axes[3].IsAxisVisible = false;

            // No series exist until FillGraph runs.
            if (current == null && dryCurrent==null)
                return;

            if (v1000 == false)
            {
                if (IsFreqChecked == true)
                {
                    _plot.Series.Add(freq);
                    _plot.Axes[3].Title = "Hz";
                    _plot.Axes[3].IsAxisVisible = true;
                }

                if (IsCurrChecked == true)
                {
                    _plot.Series.Add(current);
                    _plot.Axes[1].Title = "A";

                }

                // Axis 1 collects the units of everything it shows, joined by " ,": current,
                // voltage and converter temperature give "A ,V ,°C".
                if(IsVoltChecked==true)
                {
                    if (_plot.Axes[1].Title != "")
                        _plot.Axes[1].Title += " ,";
                    _plot.Series.Add(voltage);
                    _plot.Axes[1].Title += "V";
                }

                if (IscTempChecked == true)
                {
                    _plot.Series.Add(cTemp);
                }

                if (IsbTempChecked == true)
                {
                    _plot.Series.Add(bTemp);
                    
                }

                if (IsbTempChecked == true || IscTempChecked == true)
                {
                    if (_plot.Axes[1].Title != "")
                        _plot.Axes[1].Title += " ,";
                    _plot.Axes[1].Title += "°C";
                }
            }

            else
            {
                if (IsDFChecked == true)
                {
                    _plot.Series.Add(dryFreq);
                    _plot.Axes[3].Title = "Hz";
                    _plot.Axes[3].IsAxisVisible = true;
                }

                if (IsRFChecked == true)
                {
                    _plot.Series.Add(ruFreq);
                    _plot.Axes[3].Title = "Hz";
                    _plot.Axes[3].IsAxisVisible = true;
                }

                if (IsDCChecked == true)
                {
                    _plot.Series.Add(dryCurrent);
                    _plot.Axes[1].Title = "A";

                }

                if(IsRCChecked == true)
                {
                    _plot.Series.Add(ruCurrent);
                    _plot.Axes[1].Title = "A";
                }

                // Two-drive titles are built the same way and skip units already present:
                // dryCurrent, dryPower and dryTemp give "A ,kW ,°C".
                if(IsDPChecked==true)
                {
                    if (_plot.Axes[1].Title != "" && !_plot.Axes[1].Title.EndsWith(" ,"))
                        _plot.Axes[1].Title += " ,";
                    _plot.Series.Add(dryPower);
                    _plot.Axes[1].Title += "kW";
                }

                if(IsRPChecked==true)
                {
                    _plot.Series.Add(ruPower);
                    if (!_plot.Axes[1].Title.Contains("kW"))
                        _plot.Axes[1].Title += "kW";

                }

                if (IsDTChecked == true)
                {
                    if (_plot.Axes[1].Title != "" && !_plot.Axes[1].Title.EndsWith(" ,"))
                        _plot.Axes[1].Title += " ,";
                    _plot.Series.Add(dryTemp);
                    _plot.Axes[1].Title += "°C";
                }

                if (IsRTChecked == true)
                {
                    if (_plot.Axes[1].Title != "" && !_plot.Axes[1].Title.EndsWith(" ,"))
                        _plot.Axes[1].Title += " ,";
                    _plot.Series.Add(ruTemp);
                    if (!_plot.Axes[1].Title.Contains("°C"))
                        _plot.Axes[1].Title += "°C";

                }

                if(IsCPChecked==true)
                {
                    _plot.Series.Add(combinedPower);
                    if (!_plot.Axes[1].Title.Contains("kW"))
                        _plot.Axes[1].Title += "kW";
                }
            }
            // An axis is shown only when some series gave it a title.
            if(_plot.Axes[1].Title!="")
            {
                _plot.Axes[1].IsAxisVisible = true;
            }



            if (IsPress1Checked == true)
            {
                _plot.Series.Add(pressure1);
                _plot.Axes[2].Title = "mbar";
            }


            if (IsPress2Checked == true)
            {
                _plot.Series.Add(pressure2);
                _plot.Axes[2].Title = "mbar";
            }

            if (IsPress3Visible == Visibility.Visible)
            {
                if (IsPress3Checked == true)
                {
                    _plot.Series.Add(pressure3);
                    _plot.Axes[2].Title = "mbar";
                }
            }

            if (_plot.Axes[2].Title != "")
            {
                _plot.Axes[2].IsAxisVisible = true;
            }

            // The clear at the top removes the event lines, so they are re-added from annos on
            // every redraw.
            if (IsAnnoChecked == true)
            {
                foreach (Annotation a in annos)
                    _plot.Annotations.Add(a);
            }

            // Every added series draws straight segments between its points, and the tracker
            // reports only real points; Series_MouseDown handles double-clicks on them.
            foreach(Series s in _plot.Series)
            {
                (s as LineSeries).InterpolationAlgorithm = null;
                (s as LineSeries).CanTrackerInterpolatePoints = false;
                s.MouseDown += Series_MouseDown;
            }

            _plot.InvalidatePlot(true);
            OnPropertyChanged("ChartModel");
        }

        private void wc_LogProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadText = e.BytesReceived + " / " + "3276795";

        }
        /// <summary>
        /// Reads the pump description from the device; the completion handler uses the reply.
        /// </summary>
        private void ConnectWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WebClient wc = new WebClient();
            wc.Proxy = null;
            try
            {
                webstr = wc.DownloadString("http://" + con + "/!getPump");
                _connected = true;
            }
            catch (Exception)
            {
                _connected = false;
            }
        }

        /// <summary>
        /// Takes fields 1 and 15 of the comma-separated reply as the converter and pump texts.
        /// </summary>
        private void ConnectWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_connected)
            {
                IPText = "Connected to " + con;
                string[] pstr = webstr.Split(',');
                getConverter(pstr[1]);
                getPump(pstr[15]);
                GraphChecked = true;
            }
            else
            {
                IPText = "Error connecting to " + con;
            }
        }
        /// <summary>
        /// Address of the connected device, used by DownloadLog and the download handlers; it stays
        /// empty until Connect runs with an item selected.
        /// </summary>
        String con = "";
        String sysInfo = "";
        /// <summary>
        /// Connects to the selected device over HTTP. !getCvT gives the converter and pump texts,
        /// and !sysInfo the firmware and serial texts; unless sysInfo marks the IsSMART layout,
        /// !isV1000 decides the two-drive layout. Any failure shows a message and blanks the status
        /// texts. IsV1000 is settled before the texts are set, because the labels of ConvText,
        /// PumpText, CVTSER and PUMPSER depend on it.
        /// </summary>
        private void Connect()
        {
            if (_current != null)
            {
                // Discovered items read "*", address, space, serial. Removing "*" and taking the
                // text before the first space leaves the address for both kinds of item.
                con = _current.Content.ToString().Replace("*","").Split(' ')[0];
                WebClientTimeOut wc = new WebClientTimeOut();
                wc.TimeOut = 200;
                wc.Proxy = null;
                // Reset before any request, so a failed connection does not keep the previous
                // device's layout.
                IsV1000 = false;
                try
                {
                    webstr = wc.DownloadString("http://" + con + "/!getCvT");
                    sysInfo = wc.DownloadString("http://" + con + "/!sysInfo");
                    // Five '|'-separated fields, with the tag compared here as the fifth, mark the
                    // IsSMART layout. Only other devices are asked about the two-drive layout, and
                    // a reply of exactly "1" selects it.
                    if (sysInfo.Split('|').Length == 5 && sysInfo.Split('|')[4] == "SMART")
                    {
                        IsSMART = true;
                    } else
                    {
                        string res = wc.DownloadString("http://" + con + "/!isV1000");
                        if(res=="1")
                        {
                            IsV1000 = true;
                            IsSMART = false;
                        } else
                        {
                            IsSMART = false;
                            IsV1000 = false;
                        }
                    }

                                        
                    _connected = true;
                }
                catch (Exception)
                {
                    MessageBox.Show("Error connecting to " + con);
                    _connected = false;
                }
                if (_connected)
                {
                    IPText = "Connected to " + con;
                    string[] pstr = webstr.Split(',');
                    // Field 0 of the !getCvT reply is the converter text and field 1 the pump
                    // text. getPump runs second because it can override ConvText.
                    getConverter(pstr[0]);
                    getPump(pstr[1]);
                    if(sysInfo.Contains('|'))
                    {
                        // NUL characters become spaces before the first four fields go to the
                        // labels.
                        sysInfo = sysInfo.Replace('\0', ' ');
                        TPUFW = sysInfo.Split('|')[0];
                        TPUSER = sysInfo.Split('|')[1];
                        CVTSER = sysInfo.Split('|')[2];
                        PUMPSER = sysInfo.Split('|')[3];
                    }
                }
                else
                {
                    IPText = "Error connecting to " + con;
                    PumpText = "";
                    ConvText = "";
                    TPUFW = "";
                    TPUSER = "";
                    CVTSER = "";
                    PUMPSER = "";
                }
            }
        }

        private bool canDownload()
        {
            return true;
        }

        /// <summary>
        /// Sets the pump label for the current layout. A single-drive pump text containing the text
        /// tested here also sets the converter label, overwriting what getConverter wrote.
        /// </summary>
        private void getPump(string p)
        {
            if (IsV1000 == false)
            {
                PumpText = "Pump Type: " + p;
                if (p.Contains("SL 80"))
                    ConvText = "Converter Type: TurboDrive 400";
            }
            else
            {
                PumpText = "Dryvac: " + p;
            }

        }
        /// <summary>
        /// Sets the converter label for the current layout; Connect calls it before getPump.
        /// </summary>
        private void getConverter(string p)
        {
            if (IsV1000 == false)
            {
                ConvText = "Converter Type: " + p;
            }
            else
            {
                ConvText = "Ruvac: " + p;
            }

        }
        private void LogWorker_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        private void LogWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Copying the handler first keeps the null check and the call on the same delegate if a
        /// subscriber leaves in between. The caller's member name is used only when no name is
        /// passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The main window. Its DataContext, an OxyData, is created in the XAML.
    /// </summary>
    public partial class OxyTestMain : Window
    {
        public OxyTestMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A double-click on a row of either list shows the chart around the selected
        /// operating-log row, which needs an operating log.
        /// </summary>
        private void LogRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OxyData data = (OxyData)DataContext;
            if (data.LogList.Count > 0)
                data.switchToGraph();
        }
    }
}
