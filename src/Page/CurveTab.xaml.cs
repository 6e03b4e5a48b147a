/*
 * Shows up to four channels of points on a DynamicDataDisplay chart, plus one derived curve
 * computed from them. Callers either fill the public buffers data1 to data4 and call Plot, whose
 * one-shot timer tick moves the buffered points onto the chart, or call AddMany to replace a
 * channel's points outright. The third and fourth channels are held in dataSource4 and
 * dataSource5, and dataSource3 holds only the derived curve. The four line graphs exist only after
 * UserControl_Loaded has run, so HidePlot must not be called before then. While bStart is false,
 * mouse moves track the pointer and left clicks alternately place two vertical cursor lines,
 * showing the X span between them and each channel's Y difference.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Navigation;
using VelleRex;
using VelleRex.Language;


namespace VelleRex.Page
{
    /// <summary>
    /// CurveTab.xaml 的交互逻辑
    /// </summary>
    public partial class CurveTab : UserControl
    {
        /// <summary>
        /// Set on the first Loaded event, so the four line graphs are added only once even if
        /// Loaded is raised again.
        /// </summary>
        bool bLoad = false;
       
        /// <summary>
        /// Chart series for channel 1; dataSource2, dataSource4 and dataSource5 hold channels 2, 3
        /// and 4, and dataSource3 is reserved for the derived curve.
        /// </summary>
        public ObservableDataSource<Point> dataSource1 = new ObservableDataSource<Point>();
        public ObservableDataSource<Point> dataSource2 = new ObservableDataSource<Point>();
        public ObservableDataSource<Point> dataSource3 = new ObservableDataSource<Point>();
        public ObservableDataSource<Point> dataSource4 = new ObservableDataSource<Point>();
        public ObservableDataSource<Point> dataSource5 = new ObservableDataSource<Point>();
       
        List<Point> tmpdt1 = new List<Point>();
        List<Point> tmpdt2 = new List<Point>();
        List<Point> tmpdt3 = new List<Point>();
        List<Point> tmpdt4 = new List<Point>();
        PerformanceCounter performanceCounter = new PerformanceCounter();
        /// <summary>
        /// The derived curve's graph; it is null while no derived curve is on the chart, which is
        /// what PlotNewCurve and ClearPlot test.
        /// </summary>
        LineGraph graphPlot;
        /// <summary>
        /// Created in UserControl_Loaded and dereferenced by HidePlot without a null check.
        /// </summary>
        LineGraph graphPlot1, graphPlot2,graphPlot3,graphPlot4;
        /// <summary>
        /// Created lazily by the first Plot call and reused after that.
        /// </summary>
        DispatcherTimer dispatcherTimer1;
        /// <summary>
        /// Buffers that time_Tick1 appends to the chart and then empties; data3 feeds dataSource4
        /// and data4 feeds dataSource5.
        /// </summary>
        public List<Point> data1 = new List<Point>();
        public List<Point> data2 = new List<Point>();
        public List<Point> data3 = new List<Point>();
        public List<Point> data4 = new List<Point>();
        /// <summary>
        /// Numbers the first two legend names, e.g. indexTag 1 gives "CH1" and "CH2".
        /// </summary>
        public int indexTag = 0;
        /// <summary>
        /// Selects which cursor line the next left click moves: 1 moves verLine1 and 2 moves
        /// verLine2, and each click switches to the other.
        /// </summary>
        int nCursorflag = 1;
        /// <summary>
        /// While true, mouse tracking and cursor placement are both ignored.
        /// </summary>
        public bool bStart = false;
        /// <summary>
        /// value and valueY hold the last pointer position in data coordinates; value2 holds the
        /// other cursor's X during a click.
        /// </summary>
        double value = 0, value2 = 0,valueY=0;
        Queue q = new Queue();
        public CurveTab()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!bLoad)
            {
                bLoad = true;
                // Only the first two channels take their names from indexTag; channels 3 and 4
                // keep fixed names.
                string strName = "CH" + indexTag.ToString();
                graphPlot1 = plotter.AddLineGraph(dataSource1, Colors.LimeGreen, 2, strName);
                strName = "CH" + (indexTag + 1).ToString();
                graphPlot2 = plotter.AddLineGraph(dataSource2, Colors.Yellow, 2, strName);
                graphPlot3 = plotter.AddLineGraph(dataSource4, Colors.Red, 2, "CH3");
                graphPlot4 = plotter.AddLineGraph(dataSource5, Colors.Blue, 2, "CH4");

                plotter.NewLegendVisible = false;            
                plotter.Viewport.FitToView();
              
            }
        }
        /// <summary>
        /// iflag 0 gives channel 1 minus channel 2, and 3 gives channel 3 minus channel 4, point by
        /// point. 1, 2, 4 and 5 give the step-to-step difference of channel 1, 2, 3 or 4. Any other
        /// value adds the line with no points.
        /// </summary>
        public void PlotNewCurve(int iflag)
        {
            // An earlier derived curve is removed first so only one derived line is on the plot.
            if (graphPlot != null)
            {
                plotter.Children.Remove(graphPlot);               
                dataSource3.Collection.Clear();              
                graphPlot = null;
            }
            if (graphPlot == null)
            {
                List<Point> data = new List<Point>();
                // The derived curve's legend title comes from the language table.
                string st = LangHelper.GetEnum("CurveTab_0000");
                graphPlot = plotter.AddLineGraph(dataSource3, Colors.SkyBlue, 2, st);
               

                // The shorter of the two lengths keeps both indexes in range, e.g. 100 and 80
                // points give 80 differences at channel 1's X values.
                int count = dataSource1.Collection.Count > dataSource2.Collection.Count ? dataSource2.Collection.Count : dataSource1.Collection.Count;
                if (iflag == 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        Point pPt = new Point();
                        pPt.X = dataSource1.Collection[i].X;
                        pPt.Y = dataSource1.Collection[i].Y - dataSource2.Collection[i].Y;
                        data.Add(pPt);
                    }
                }

                count = dataSource1.Collection.Count;
                if (iflag == 1)
                {
                    // Starting at 1 keeps i - 1 valid, so n points give n - 1 differences and 0 or
                    // 1 points give none; Y values 2, 5, 9 give 3 and 4 at the second and third X.
                    for (int i = 1; i < count; i++)
                    {
                        Point pPt = new Point();
                        pPt.X = dataSource1.Collection[i].X;
                        pPt.Y = dataSource1.Collection[i].Y - dataSource1.Collection[i - 1].Y;
                        data.Add(pPt);
                    }
                }

                count = dataSource2.Collection.Count;
                if (iflag == 2)
                {
                    for (int i = 1; i < count; i++)
                    {
                        Point pPt = new Point();
                        pPt.X = dataSource2.Collection[i].X;
                        pPt.Y = dataSource2.Collection[i].Y - dataSource2.Collection[i - 1].Y;
                        data.Add(pPt);
                    }
                }
             
                count = dataSource4.Collection.Count > dataSource5.Collection.Count ? dataSource5.Collection.Count : dataSource4.Collection.Count;
                if (iflag == 3)
                {
                    for (int i = 0; i < count; i++)
                    {
                        Point pPt = new Point();
                        pPt.X = dataSource4.Collection[i].X;
                        pPt.Y = dataSource4.Collection[i].Y - dataSource5.Collection[i].Y;
                        data.Add(pPt);
                    }
                }

                count = dataSource4.Collection.Count;
                if (iflag == 4)
                {
                    for (int i = 1; i < count; i++)
                    {
                        Point pPt = new Point();
                        pPt.X = dataSource4.Collection[i].X;
                        pPt.Y = dataSource4.Collection[i].Y - dataSource4.Collection[i - 1].Y;
                        data.Add(pPt);
                    }
                }

                count = dataSource5.Collection.Count;
                if (iflag == 5)
                {
                    for (int i = 1; i < count; i++)
                    {
                        Point pPt = new Point();
                        pPt.X = dataSource5.Collection[i].X;
                        pPt.Y = dataSource5.Collection[i].Y - dataSource5.Collection[i - 1].Y;
                        data.Add(pPt);
                    }
                }

                // All points are added in one call, after the chosen loop has finished.
                dataSource3.AppendMany(data);
            }
        }

        /// <summary>
        /// Odd values hide a channel and the next even value shows it again: 1/2 for channel 1, 3/4
        /// for channel 2, 5/6 for channel 3, 7/8 for channel 4. Any other value does nothing.
        /// </summary>
        public void HidePlot(int iflag)
        {
            if (iflag == 1)
            {
                graphPlot1.Visibility = Visibility.Hidden;
            }
            if (iflag == 2)
            {
                graphPlot1.Visibility = Visibility.Visible;
            }
            if (iflag == 3)
            {
                graphPlot2.Visibility = Visibility.Hidden;
            }
            if (iflag == 4)
            {
                graphPlot2.Visibility = Visibility.Visible;
            }
            if (iflag == 5)
            {
                graphPlot3.Visibility = Visibility.Hidden;
            }
            if (iflag == 6)
            {
                graphPlot3.Visibility = Visibility.Visible;
            }
            if (iflag == 7)
            {
                graphPlot4.Visibility = Visibility.Hidden;
            }
            if (iflag == 8)
            {
                graphPlot4.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Empties the buffers and all four channel series. The derived curve is removed and the
        /// legend hidden only when a derived curve is shown. The timer is left as it is, but a
        /// pending tick then finds empty buffers and adds nothing.
        /// </summary>
        public void ClearPlot()
        {
            data1.Clear();
            data2.Clear();
            data3.Clear();
            data4.Clear();         
            dataSource1.Collection.Clear();
            dataSource2.Collection.Clear();
            dataSource4.Collection.Clear();
            dataSource5.Collection.Clear();
            if (graphPlot != null)
            {
                plotter.Children.Remove(graphPlot);
                dataSource3.Collection.Clear();

                graphPlot = null;
                plotter.LegendVisibility = Visibility.Hidden;
            }
            tmpdt1.Clear();
            tmpdt2.Clear();
        }
        /// <summary>
        /// Each call arms one flush: time_Tick1 disables the timer before it copies the buffers, so
        /// it runs once per Plot call on the dispatcher thread.
        /// </summary>
        public void Plot()
        {
            if (dispatcherTimer1 == null)
            {
                this.dispatcherTimer1 = new DispatcherTimer();                
                dispatcherTimer1.Interval = TimeSpan.FromMilliseconds(0.001);
                this.dispatcherTimer1.Tick += new EventHandler(time_Tick1);
            }
            dispatcherTimer1.IsEnabled = true;
        }

        /// <summary>
        /// A channel is replaced only when its list has points, so an empty list leaves that
        /// channel's current data on the chart; dt3 goes to dataSource4 and dt4 to dataSource5.
        /// </summary>
        public void AddMany(List<Point> dt1, List<Point> dt2, List<Point> dt3, List<Point> dt4)
        {
            if (dt1.Count != 0)
            {
                dataSource1.Collection.Clear();
                dataSource1.AppendMany(dt1);
            }
            if (dt2.Count != 0)
            {
                dataSource2.Collection.Clear();
                dataSource2.AppendMany(dt2);
            }
            if (dt3.Count != 0)
            {
                dataSource4.Collection.Clear();
                dataSource4.AppendMany(dt3);
            }
            if (dt4.Count != 0)
            {
                dataSource5.Collection.Clear();
                dataSource5.AppendMany(dt4);
            }
        }
        /// <summary>
        /// The timer is disabled first so each Plot call gives one tick. The buffers are cleared
        /// after appending so the same points are not added twice.
        /// </summary>
        private void time_Tick1(Object sender, EventArgs e)
        {            
            dispatcherTimer1.IsEnabled = false;
            dataSource1.AppendMany(data1);
            dataSource2.AppendMany(data2);
            dataSource4.AppendMany(data3);
            dataSource5.AppendMany(data4);
            data1.Clear();
            data2.Clear();
            data3.Clear();
            data4.Clear();
        }
        /// <summary>
        /// Clicks with X below 0 or above 600000 are ignored; 600000 is the same limit that
        /// val_TextChanged puts on typed values.
        /// </summary>
        private void plotter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {          
            if (value < 0 || value > 600000)
                return;
            if (nCursorflag == 1 && bStart==false)
            {                    
                verLine1.Value = value;
                value2 = verLine2.Value;
                int n1, n2;
                // X is turned into a sample index with the X distance between two samples, so
                // X = 1.0 gives index 500. The cast truncates toward zero.
                n1 = (int)(value / MainWindow.dStep);
                n2 = (int)(value2 / MainWindow.dStep);
                // Orders the indexes so n1 is the larger: clicks at index 10 with the other cursor
                // at 30 give ntmp 30, so n2 becomes 10 and n1 becomes 30.
                int ntmp = n1 > n2 ? n1 : n2;
                if (ntmp != n1)
                {
                    n2 = n1;
                    n1 = ntmp;
                }
                // Only the smaller index is clamped at 0.
                if (n2 < 0)
                {
                    n2 = 0;
                }
                // Both X values are cut to three decimals before subtracting, e.g. 1.23456 and 0.5
                // show as "1.234-0.500=0.734".
                double x1 = value > value2 ? value : value2;
                double x2 = value < value2 ? value : value2;
                x1 = Math.Floor(x1 * 1000) / 1000;
                x2 = Math.Floor(x2 * 1000) / 1000;
                xVal.Text = x1.ToString("#0.000") + "-" + x2.ToString("0.000") + "=" + (x1 - x2).ToString("#0.000");
                
                // Count > n1 keeps index n1 valid, and n2 ≤ n1 keeps n2 valid too. A channel whose
                // data ends before the cursor keeps its previous text.
                if (dataSource1.Collection.Count > 0 && dataSource1.Collection.Count >= n2 && dataSource1.Collection.Count() > n1)
                {
                    // Both Y values are shown as they are and only their difference is rounded to
                    // two decimals.
                    ch1Val.Text = Convert.ToString(dataSource1.Collection[n1].Y) + "-" + Convert.ToString(dataSource1.Collection[n2].Y) + "=" + (dataSource1.Collection[n1].Y - dataSource1.Collection[n2].Y).ToString("#0.00");
                }
                if (dataSource2.Collection.Count > 0 && dataSource2.Collection.Count >= n2 && dataSource2.Collection.Count() > n1)
                {
                    ch2Val.Text = Convert.ToString(dataSource2.Collection[n1].Y) + "-" + Convert.ToString(dataSource2.Collection[n2].Y) + "=" + (dataSource2.Collection[n1].Y - dataSource2.Collection[n2].Y).ToString("#0.00");
                }
                if (dataSource4.Collection.Count > 0 && dataSource4.Collection.Count >= n2 && dataSource4.Collection.Count() > n1)
                {
                    ch3Val.Text = Convert.ToString(dataSource4.Collection[n1].Y) + "-" + Convert.ToString(dataSource4.Collection[n2].Y) + "=" + (dataSource4.Collection[n1].Y - dataSource4.Collection[n2].Y).ToString("#0.00");
                }
                if (dataSource5.Collection.Count > 0 && dataSource5.Collection.Count >= n2 && dataSource5.Collection.Count() > n1)
                {
                    ch4Val.Text = Convert.ToString(dataSource5.Collection[n1].Y) + "-" + Convert.ToString(dataSource5.Collection[n2].Y) + "=" + (dataSource5.Collection[n1].Y - dataSource5.Collection[n2].Y).ToString("#0.00");
                }
                // The next click moves verLine2.
                nCursorflag = 2;
            }
            else if (nCursorflag == 2 && bStart == false)
            {                   
                verLine2.Value = value;
                value2 = verLine1.Value;
                int n1, n2;
                n1 = (int)(value / MainWindow.dStep);
                n2 = (int)(value2 / MainWindow.dStep);
                int ntmp = n1 > n2 ? n1 : n2;
                if (ntmp != n1)
                {
                    n2 = n1;
                    n1 = ntmp;
                }
                if (n2 < 0)
                    n2 = 0;
                double x1 = value > value2 ? value : value2;
                double x2 = value < value2 ? value : value2;
                x1 = Math.Floor(x1 * 1000) / 1000;
                x2 = Math.Floor(x2 * 1000) / 1000;
                xVal.Text = x1.ToString("#0.000") + "-" + x2.ToString("0.000") + "=" + (x1 - x2).ToString("#0.000");
                if (dataSource1.Collection.Count > 0 && dataSource1.Collection.Count > n1 && dataSource1.Collection.Count >= n2)
                {
                    ch1Val.Text = Convert.ToString(dataSource1.Collection[n1].Y) + "-" + Convert.ToString(dataSource1.Collection[n2].Y) + "=" +
                    (dataSource1.Collection[n1].Y - dataSource1.Collection[n2].Y).ToString("#0.00");
                }
                if (dataSource2.Collection.Count > 0 && dataSource2.Collection.Count >= n2 && dataSource2.Collection.Count() > n1)
                {
                    ch2Val.Text = Convert.ToString(dataSource2.Collection[n1].Y) + "-" + Convert.ToString(dataSource2.Collection[n2].Y) + "=" +
                    (dataSource2.Collection[n1].Y - dataSource2.Collection[n2].Y).ToString("#0.00");
                }
                if (dataSource4.Collection.Count > 0 && dataSource4.Collection.Count >= n2 && dataSource4.Collection.Count() > n1)
                {
                    ch3Val.Text = Convert.ToString(dataSource4.Collection[n1].Y) + "-" + Convert.ToString(dataSource4.Collection[n2].Y) + "=" +
                    (dataSource4.Collection[n1].Y - dataSource4.Collection[n2].Y).ToString("#0.00");
                }
                if (dataSource5.Collection.Count > 0 && dataSource5.Collection.Count >= n2 && dataSource5.Collection.Count() > n1)
                {
                    ch4Val.Text = Convert.ToString(dataSource5.Collection[n1].Y) + "-" + dataSource5.Collection[n2].Y + "=" +
                    (dataSource5.Collection[n1].Y - dataSource5.Collection[n2].Y).ToString("#0.00");
                }

                // The next click moves verLine1 again.
                nCursorflag = 1;
                   
            }
        }

        /// <summary>
        /// Converts the pointer position through the chart transform into data coordinates, which
        /// the click handler then reads; the position stops updating while bStart is true.
        /// </summary>
        private void plotter_MouseMove(object sender, MouseEventArgs e)
        {
            if (bStart == false)
            {
                ChartPlotter chart = sender as ChartPlotter;
                Point mousePos = cursor.Position.ScreenToData(chart.Transform);
                value = mousePos.X;
                valueY = mousePos.Y;     
            }              
        }

        /// <summary>
        /// Values above 600000 are reset to 600000. Text that is not an integer, including empty
        /// text, makes Convert.ToInt32 throw, which shows a localized message and puts focus back
        /// in the box.
        /// </summary>
        private void val_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            try
            {
                if (Convert.ToInt32(tb.Text) > 600000)
                    tb.Text = "600000";
            }
            catch
            {
                System.Windows.MessageBox.Show(VelleRex.Language.LangHelper.GetEnum("Watch_0007"));
                tb.Focus();
            }
        }
    }
}
