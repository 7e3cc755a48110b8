using System;
using HelixToolkit.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;
using System.Globalization;

namespace Display3DModel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : Window
    {
        //constants

        const string MODEL_PATH = "Model/model.stl";

        /// <summary>
        /// Every translation and rotation accumulates into this one matrix, and each handler
        /// reassigns device3D.Transform from it afterwards, so the model's pose is the product of
        /// all moves so far.
        /// </summary>
        public Matrix3D matrix;

        /// <summary>
        /// Last four readings for MovingAverage, newest at index 0; the yaw path also unwraps each
        /// new reading against index 0.
        /// </summary>
        double[] dataz = new Double[4];

        public ModelVisual3D device3D = new ModelVisual3D();

        /// <summary>
        /// Xaxis and Yaxis are also borrowed as translation vectors, so any code that changes a
        /// component must set it back before the vector is used as a rotation axis again.
        /// </summary>
        public Vector3D Xaxis = new Vector3D(1.0, 0, 0);
        public Vector3D Yaxis = new Vector3D(0, 1.0, 0);
        public Vector3D Zaxis = new Vector3D(0.0, 0, 1);

        public Point3D center;

        public Model3D torp;

        public double angle = 0;

        public SerialPort serialPort1 = new SerialPort();

        public MainWindow()
        {
            this.InitializeComponent();

            // Hook up the serial port data handler
            serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(serialPort1_DataReceived);

            this.portComboBox.SelectedIndex = 0; // com3
            this.RateComboBox.SelectedIndex = 1; // 14400
            this.viewPort3d.ShowFieldOfView = true;

            center = new Point3D(0, 0, 0);

            torp = Display3d(MODEL_PATH); // import the model

            this.device3D.Content = torp; // set our content to the torp

            //Add the torp to view port
            viewPort3d.Children.Add(device3D);

            // Borrow Yaxis to shift the model 40 units down, then restore its unit length.
            Yaxis.Y = -40;

            matrix.Translate(Yaxis);

            device3D.Transform = new MatrixTransform3D(matrix);

            Yaxis.Y = 1;

        }

        /// <summary>
        /// Signature used to marshal WriteData onto the UI thread.
        /// </summary>
        delegate void UpdateUiTextDelegate(char[] text);

        //event handler for serial port reading
        void serialPort1_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            Char[] buf = new Char[512];

            // Runs on the serial port's worker thread; the pause lets more bytes arrive so one
            // read is likely to hold a whole START...STOP frame.
            System.Threading.Thread.Sleep(100);

            try
            {
                // Read may fill fewer than 512 chars; the rest stay '\0' and are carried into the
                // text.
                sp.Read(buf, 0, buf.Length);

                // The UI may only be touched on the dispatcher thread; a fresh buffer per event
                // means queued calls never share one.
                if (!this.Dispatcher.CheckAccess())
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new UpdateUiTextDelegate(WriteData), buf);
                else
                    WriteData(buf);
            }
            catch (Exception)
            {

            }
        }

        // Write data read from serial port to text box, parse it and move 3d model
        private void WriteData(Char[] buf)
        {
            string data = "";

            string text = new string(buf);

            // "xxSTARTdataSTOPyy" gives ["xx","data","yy"]; "aSTOPSTARTdataSTOP" gives
            // ["a","","data",""], hence the fallback to index 2. Fewer than three pieces leaves
            // data empty and nothing happens.
            string[] splitArray = text.Split(new string[] { "START", "STOP" }, StringSplitOptions.None);

            if (splitArray.Length >= 3)
            {
                if (splitArray[1] != "")
                    data = splitArray[1];
                else
                    data = splitArray[2];
            }

            if (data != "")
            {
                //Show data part of incoming string on textbox
                this.textBox2.Text = data;

                //Move 3D object based on the incoming data
                Move_3DO(data);

            }
        }

        // Move the 3D model based on the incoming data
        private void Move_3DO(string buf)
        {

            if (Yaw_RadioButton.IsChecked.Value)
            {
                // Expects a line break before the label: "\r\nAZIMUTH: 123.4\r\n" gives
                // ["","","123.4",""]. A shorter array throws, and the catch drops the frame.
                string[] splitArray = buf.Split(new string[] { "AZIMUTH: ", "\r\n" }, StringSplitOptions.None);

                try
                {
                    double d;

                    if (!Double.TryParse(splitArray[2], NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                        return;// not a number - do nothing

                    // keep the reading within 180 degrees of the last one, so the average does not jump at 0/360
                    d = dataz[0] + Math.IEEERemainder(d - dataz[0], 360);

                    // Example: last reading 350 and new reading 5 become 365 before averaging, not
                    // 5.
                    d = MovingAverage(d);

                    // Maps the average back toward -180..180, e.g. 365 becomes 5 and 359 becomes
                    // -1.
                    d = (d > 180) ? d - 360 : d;

                    // angle is the total rotation already applied, so d becomes only the change.
                    // Example: angle 30 and target 35 rotate by 5, and angle becomes 35.
                    d -= angle;

                    //The following allows the 3D object to rotate about the axis location rather than the object location

                    angle += d;
                    // The Quaternion angle is in degrees.
                    matrix.Rotate(new Quaternion(Zaxis, d));
                    device3D.Transform = new MatrixTransform3D(matrix);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // "PITCH: 12.5\r\n" gives ["","12.5",""]. Pitch is averaged as received, with no
                // 0/360 unwrapping.
                string[] splitArray = buf.Split(new string[] { "PITCH: ", "\r\n" }, StringSplitOptions.None);

                try
                {
                    double d;

                    if (!Double.TryParse(splitArray[1], NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                        return;// not a number - do nothing

                    d = MovingAverage(d);

                    //The following allows the 3D object to rotate about the axis location rather than the object location

                    d -= angle;

                    angle += d;
                    matrix.Rotate(new Quaternion(Xaxis, d));
                    device3D.Transform = new MatrixTransform3D(matrix);
                }
                catch (Exception)
                {
                }
            }
        }


        // Fetch the specified model and return model3D
        private Model3D Display3d(string path)
        {
            // Returns null if loading fails; the caller then puts null content into device3D.
            Model3DGroup modelGroup = null;
            Model3D device = null;
            try
            {
                this.viewPort3d.RotateGesture = new System.Windows.Input.MouseGesture(System.Windows.Input.MouseAction.LeftClick);

                //ModelImporter import a 3D model file and turn it into a 3D model that can appended to the scene.
                ModelImporter importer = new ModelImporter();

                //Load the 3D model file.
                modelGroup = importer.Load(path);

                // Only the first child of the imported group is shown.
                device = modelGroup.Children[0];

                //Change the color of the 3D model.
                GeometryModel3D deviceGeometry = device as GeometryModel3D;
                // If the child is not a GeometryModel3D, this throws and the catch reports it, but
                // device is still returned uncoloured.
                deviceGeometry.Material = new DiffuseMaterial(new SolidColorBrush(Colors.DarkGray));

            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception Error : " + ex.StackTrace);
            }
            return device;
        }

        // Test Button - rotate by 10 degree right

        private void move_right_click(object sender, RoutedEventArgs e)
        {

            // Overwrites angle, which the serial paths use as the running total.
            angle = 10;

            if (Yaw_RadioButton.IsChecked.Value)
                matrix.Rotate(new Quaternion(Zaxis, angle));
            else
                matrix.Rotate(new Quaternion(Xaxis, angle));

            this.device3D.Transform = new MatrixTransform3D(this.matrix);
        }

        // Test Button - rotate by 10 degree left

        private void move_left_click(object sender, RoutedEventArgs e)
        {
            angle = -10;

            if (Yaw_RadioButton.IsChecked.Value)
                matrix.Rotate(new Quaternion(Zaxis, angle));
            else
                matrix.Rotate(new Quaternion(Xaxis, angle));

            this.device3D.Transform = new MatrixTransform3D(this.matrix);
        }

        // Test Button - move in x direction

        private void X_click(object sender, RoutedEventArgs e)
        {
            //Translate the 3D model in the left or right direction depending on the text box entry
            int it;
            // Xaxis is borrowed as the translation vector and reset because pitch rotates about
            // it.
            if (!Int32.TryParse(Xbox.Text, out it))
                return; // it isn't a number - do nothing.

            Xaxis.X = it;

            this.matrix.Translate(Xaxis);

            Xaxis.X = 1; // Xaxis is also the pitch axis

            this.device3D.Transform = new System.Windows.Media.Media3D.MatrixTransform3D(this.matrix);
        }

        // Test Button - move in Y direction

        private void Y_click(object sender, RoutedEventArgs e)
        {
            //Translate the 3D model up or down depending on the text box entry

            int it;
            if (!Int32.TryParse(Ybox.Text, out it))
                return; // it isn't a number - do nothing.

            Yaxis.Y = it;

            this.matrix.Translate(Yaxis);
            this.device3D.Transform = new System.Windows.Media.Media3D.MatrixTransform3D(this.matrix);
        }

        //Connect to serial port

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            if (serialPort1.IsOpen) return;

            try
            {
                int baudRate;
                // Falls back to 9600 when the rate text is not an integer.
                if (!Int32.TryParse(this.RateComboBox.Text, out baudRate))
                    baudRate = 9600;
                serialPort1.BaudRate = baudRate; // Set the BaudRate
                serialPort1.PortName = this.portComboBox.Text; // Set the PortNumber
                serialPort1.Open();  // Open the serial port
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //Scan for available COM port and let user select COM port to connect to

        private void Scan_Click(object sender, RoutedEventArgs e)
        {
            // Counts every port the system reports, including ones already listed.
            int i = 0; // this is the number of ports found

            foreach (string s in SerialPort.GetPortNames())
            {
                if (this.portComboBox.Items.IndexOf(s) == -1)
                    this.portComboBox.Items.Add(s);
                i++;
            }

            if (i < 1)
                MessageBox.Show("NO ITEMS FOUND");
            else
            {
                // COM8 is preferred when present; otherwise the first entry is selected.
                int com8 = this.portComboBox.Items.IndexOf("COM8");
                if (com8 != -1)
                    this.portComboBox.SelectedIndex = com8;
                else
                    this.portComboBox.SelectedIndex = 0;
            }

        }

        //Disconnect from serial port

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (serialPort1.IsOpen)
                {
                    //Abort the serial port in case of freezing
                    Thread serialClose = new Thread(new ThreadStart(serialPort1.Dispose));
                    serialClose.Start();

                    while (serialPort1.IsOpen) { Thread.Sleep(1); }

                    serialClose.Abort();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //For when you hit the X at the top right hand corner of the program

        private void ON_MAINW_CLOSING(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (serialPort1.IsOpen)
            {
                // close the serial port

                Thread serialClose = new Thread(new ThreadStart(serialPort1.Dispose));
                serialClose.Start();

                // Abort the serial port in case of freezing
                while (serialPort1.IsOpen) { Thread.Sleep(1); }

                serialClose.Abort();
            }
        }

        // Select the right COM port
        private void portComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (serialPort1.IsOpen)
                return;// the open port keeps its name until Disconnect

            serialPort1.PortName = (string)portComboBox.SelectedItem;
        }

        // Set the correct baud rate
        private void RateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int baudRate;
            if (!Int32.TryParse((string)((ComboBoxItem)RateComboBox.SelectedItem).Content, out baudRate))
                return;// it isn't a number - do nothing.

            serialPort1.BaudRate = baudRate;
        }

        // Create a line between two points and add it to the view port

        private void CreateLineSegment(Point3D A, Point3D B)
        {
            LinesVisual3D line = new LinesVisual3D();
            line.Color = Colors.Black;
            line.Thickness = 1;
            line.Points.Add(A);
            line.Points.Add(B);
            viewPort3d.Children.Add(line);
        }

        /// <summary>
        /// Shifts the window one slot, walking backwards so each slot copies its neighbour before
        /// that slot is overwritten, then returns the mean. From all zeros, input 8 gives {8,0,0,0}
        /// and returns 2, so early results lean toward zero.
        /// </summary>
        private double MovingAverage(double val)
        {
            double rval = 0;

            for (var x = dataz.Length - 1; x >= 0; x--)
            {
                if (x > 0)
                    dataz[x] = dataz[x - 1];
                else
                    dataz[x] = val;
                rval += dataz[x];
            }
            rval = rval / dataz.Length;
            return rval;

        }

        /// <summary>
        /// Shares the window with serial readings, so testing here shifts the next live average.
        /// </summary>
        private void test_click(object sender, RoutedEventArgs e)
        {
            double d;
            if (!Double.TryParse(this.Xbox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                return;// not a number - do nothing
            this.Test_TextBox.Text = MovingAverage(d).ToString();
        }
    }
}
