/*
 * Drives a device over a serial link from a WPF window: button clicks become short text commands
 * written to the port, and lines the device sends back are shown on screen. The port is opened
 * when the window loads and closed when it closes, so every handler that writes depends on
 * Window_Loaded having run first. Horizontal and vertical speeds are kept here as signed values in
 * steps of 1000 between -5000 and 5000. Each step sends a new motor command and updates a
 * direction label and a progress bar. Incoming lines are raised on the serial port's own thread
 * and handed to the UI thread through each control's dispatcher.
 */
namespace bilmp {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Timers;
    using System.IO.Ports;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Signed vertical speed, positive for up and negative for down; only the up, down and
        /// reset buttons change it, always by 1000 and never past 5000 either way.
        /// </summary>
        int vertical_motor_speed = 0;
        /// <summary>
        /// Signed horizontal speed, positive for forward; changed by the forward, back and reset
        /// buttons under the same 1000-step, plus or minus 5000 rule.
        /// </summary>
        int horizontal_motor_speed = 0;
        /// <summary>
        /// Single-character command codes written after a prefix ("m" for motors, "x" for IR
        /// requests, none for the rest); the IR codes '1' to '5' also tag incoming lines in their
        /// second character.
        /// </summary>
        public const char UART_FORWARD = 'f';
        public const char UART_BACKWARD = 'b';
        public const char UART_LEFT = 'l';
        public const char UART_RIGHT = 'r';
        public const char UART_UP = 'u';
        public const char UART_DOWN = 'd';
        public const char UART_VERT_ONLY = 'v';
        public const char UART_RESET_MOTORS = 'z';
        public const char UART_ACTIVATE = '+';
        public const char UART_DEACTIVATE = '-';
        public const char UART_IR_DOWN = '1';
        public const char UART_IR_LEFT = '2';
        public const char UART_IR_RIGHT = '3';
        public const char UART_IR_FORWARD = '4';
        public const char UART_IR_BACK = '5';
        public const char UART_AUTOHEIGHT = 'a';
        public const char UART_SET_AUTOHEIGHT = 's';
        public const char UART_PLAY_SONG = 'p';
        public const char UART_TOGGLE_LOOP = 'L';
        /// <summary>
        /// Shared by all click handlers; the receive handler reads through its sender instead of
        /// this field.
        /// </summary>
        SerialPort port;

        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// The second constructor argument is the baud rate; if Open throws, the receive handler is
        /// never attached and later writes fail on an unopened port.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            //*** Modify COM3 to what appears in device manager
            port = new SerialPort("COM3", 9600);
            port.Open();
            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
        }

        private void Window_Closed(object sender, EventArgs e) {
            // Releases the port so the handle is not held after the window goes away.
            port.Close();
        }

        /// <summary>
        /// SerialPort raises this off the UI thread, so every control update below is queued with
        /// BeginInvoke and captures msg.
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            
            SerialPort port = (SerialPort)sender;
            // ReadLine blocks until a newline arrives and returns the line without it, taking one
            // line per event.
            string msg = port.ReadLine(); // read message to clear buffer
            char[] msgByte = msg.ToCharArray();
            // An IR reply needs more than three characters with 0x03 first; the second picks the
            // sensor and the text from index 2 is shown, e.g. 0x03,'4','1','7' puts "17" in
            // IR_Forward_Val. The else binds to this length test, so a matching prefix with an
            // unlisted second character shows nothing.
            if(msgByte.Length > 3 && msgByte[0] == 0x03)
                switch (msgByte[1]) {
                    case UART_IR_FORWARD: { IR_Forward_Val.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { IR_Forward_Val.Text = msg.Substring(2); })); } break;
                    case UART_IR_BACK: { IR_Back_Val.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { IR_Back_Val.Text = msg.Substring(2); })); } break;
                    case UART_IR_LEFT: { IR_Left_Val.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { IR_Left_Val.Text = msg.Substring(2); })); } break;
                    case UART_IR_RIGHT: { IR_Right_Val.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { IR_Right_Val.Text = msg.Substring(2); })); } break;
                    case UART_IR_DOWN: { IR_Down_Val.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { IR_Down_Val.Text = msg.Substring(2); })); } break;
                }
            else
                textBox_recieved.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { textBox_recieved.Text = msg; }));
        }

        /// <summary>
        /// Steps up only while below 5000, so 5000 is the top and a click there sends no command at
        /// all.
        /// </summary>
        private void forward_button_Click(object sender, RoutedEventArgs e) {
            if (horizontal_motor_speed < 5000) {
                horizontal_motor_speed = horizontal_motor_speed + 1000;

                //Show stationary, forward, or reverse direction depending of the horizontal_motor_speed
                if(horizontal_motor_speed == 0)
                {
                    HorizontalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { HorizontalDirectionText.Text = "Stationary"; }));
                    // Sends "m", a direction letter and speed/1000; zero still sends "mf0",
                    // telling the device to stop.
                    port.Write("m" + UART_FORWARD + (horizontal_motor_speed/1000));
                }
                else if(horizontal_motor_speed > 0){
                    HorizontalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { HorizontalDirectionText.Text = "Forward"; }));
                    port.Write("m" + UART_FORWARD + (horizontal_motor_speed/1000));
                }
                else{
                    HorizontalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { HorizontalDirectionText.Text = "Reverse"; }));
                    // Negative speeds go out as backward with their magnitude, so -2000 sends
                    // "mb2".
                    port.Write("m" + UART_BACKWARD + (-horizontal_motor_speed/1000));
                }
            
                // Bar value is the absolute value of speed/50, so each step adds 20 and either end
                // of the range fills it to 100.
                progressBar1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { progressBar1.Value = Math.Abs(horizontal_motor_speed / 50); }));
            }
        }

        /// <summary>
        /// Mirror of forward_button_Click with -5000 as the floor; stepping down from 1000 lands on
        /// 0 and sends "mf0".
        /// </summary>
        private void back_button_Click(object sender, RoutedEventArgs e) {
            if (horizontal_motor_speed > -5000) {
                horizontal_motor_speed = horizontal_motor_speed - 1000;

                //Show stationary, forward, or reverse direction depending of the horizontal_motor_speed
                if (horizontal_motor_speed == 0)
                {
                    HorizontalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { HorizontalDirectionText.Text = "Stationary"; }));
                    port.Write("m" + UART_FORWARD + (horizontal_motor_speed/1000));
                }
                else if (horizontal_motor_speed > 0){
                    HorizontalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { HorizontalDirectionText.Text = "Forward"; }));
                    port.Write("m" + UART_FORWARD + (horizontal_motor_speed/1000));
                }
                else{
                    HorizontalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { HorizontalDirectionText.Text = "Reverse"; }));
                    port.Write("m" + UART_BACKWARD + (-horizontal_motor_speed/1000));
                }


                progressBar1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { progressBar1.Value = Math.Abs(horizontal_motor_speed / 50); }));
            }
        }

        /// <summary>
        /// Left and right send "ml" and "mr" with no speed digit and leave both stored speeds
        /// untouched.
        /// </summary>
        private void left_button_Click(object sender, RoutedEventArgs e) {
            port.Write("m" + UART_LEFT);
        }

        private void right_button_Click(object sender, RoutedEventArgs e) {
            port.Write("m" + UART_RIGHT);
        }

        /// <summary>
        /// Same stepping as the horizontal buttons with 'u' and 'd': 2000 sends "mu2", 0 sends
        /// "mu0" and -1000 sends "md1".
        /// </summary>
        private void up_button_Click(object sender, RoutedEventArgs e) {
            if (vertical_motor_speed < 5000) {
                vertical_motor_speed = vertical_motor_speed + 1000;
                //Show stationary, up, or down direction depending of the vertical_motor_speed
                if(vertical_motor_speed == 0)
                {
                    VerticalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { VerticalDirectionText.Text = "Stationary"; }));
                    port.Write("m" + UART_UP + (vertical_motor_speed / 1000));
                }
                else if(vertical_motor_speed > 0){
                    VerticalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { VerticalDirectionText.Text = "Up"; }));
                    port.Write("m" + UART_UP + (vertical_motor_speed / 1000));
                }
                else
                {
                    VerticalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { VerticalDirectionText.Text = "Down"; }));
                    port.Write("m" + UART_DOWN + (-vertical_motor_speed / 1000));
                }
                progressBar2.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { progressBar2.Value = Math.Abs(vertical_motor_speed / 50); }));
            }
        }

        /// <summary>
        /// Lowers the vertical speed by 1000 down to -5000; a click at -5000 sends nothing.
        /// </summary>
        private void down_button_Click(object sender, RoutedEventArgs e) {
            if (vertical_motor_speed > -5000) {
                vertical_motor_speed = vertical_motor_speed - 1000;

                //Show stationary, up, or down direction depending of the vertical_motor_speed
                if (vertical_motor_speed == 0)
                {
                    VerticalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { VerticalDirectionText.Text = "Stationary"; }));
                    port.Write("m" + UART_UP + (vertical_motor_speed / 1000));
                }
                else if (vertical_motor_speed > 0){
                    VerticalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { VerticalDirectionText.Text = "Up"; }));
                    port.Write("m" + UART_UP + (vertical_motor_speed / 1000));
                }
                else
                {
                    VerticalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { VerticalDirectionText.Text = "Down"; }));
                    port.Write("m" + UART_DOWN + (-vertical_motor_speed / 1000));
                }
                progressBar2.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate() { progressBar2.Value = Math.Abs(vertical_motor_speed / 50); }));
            }
        }

        /// <summary>
        /// Zeroes both speeds so the next click starts again at plus or minus 1000, resets both
        /// bars and labels, then sends "mz".
        /// </summary>
        private void reset_button_Click(object sender, RoutedEventArgs e) {
            progressBar1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate() { progressBar1.Value = 0; }));
            progressBar2.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate() { progressBar2.Value = 0; }));
            HorizontalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate() { HorizontalDirectionText.Text = "Stationary"; }));
            VerticalDirectionText.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate() { VerticalDirectionText.Text = "Stationary"; }));
            horizontal_motor_speed = 0;
            vertical_motor_speed = 0;
            port.Write("m" + UART_RESET_MOTORS);
        }

        /// <summary>
        /// Concatenation turns the char into a one-character string for Write, so just "+" is sent
        /// with no prefix.
        /// </summary>
        private void enable_button_Click(object sender, RoutedEventArgs e) {
            port.Write("" + UART_ACTIVATE);
        }

        private void diable_button_Click(object sender, RoutedEventArgs e) {
            port.Write(""+UART_DEACTIVATE);
        }

        private void elevation_button_Click(object sender, RoutedEventArgs e) {
            port.Write("" + UART_SET_AUTOHEIGHT);
        }
        /// <summary>
        /// IR requests send "x" plus the sensor code, e.g. "x4" for forward; port_DataReceived
        /// routes a line tagged with the same code to the matching value field.
        /// </summary>
        private void IR_F_button_Click(object sender, RoutedEventArgs e) {
            port.Write("x" + UART_IR_FORWARD);
        }

        private void IR_B_button_Click(object sender, RoutedEventArgs e) {
            port.Write("x" + UART_IR_BACK);
        }

        private void IR_L_button_Click(object sender, RoutedEventArgs e) {
            port.Write("x" + UART_IR_LEFT);
        }

        private void IR_R_button_Click(object sender, RoutedEventArgs e) {
            port.Write("x" + UART_IR_RIGHT);
        }

        private void IR_D_button_Click(object sender, RoutedEventArgs e) {
            port.Write("x" + UART_IR_DOWN);
        }

        private void progressBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {

        }

        private void progressBar2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {

        }

        /// <summary>
        /// Sends 'a' alone, separate from the 's' sent by elevation_button_Click.
        /// </summary>
        private void toggle_autoheight_button_Click(object sender, RoutedEventArgs e) {
            port.Write("" + UART_AUTOHEIGHT);
        }

        private void textBox_recieved_TextChanged(object sender, TextChangedEventArgs e) {

        }

        /// <summary>
        /// Sends uppercase 'L' alone, unlike the left command, which is lowercase and follows "m".
        /// </summary>
        private void loop_button_Click(object sender, RoutedEventArgs e) {
            port.Write("" + UART_TOGGLE_LOOP);
        }

        /// <summary>
        /// Sends 'p' alone; like the other single-character commands it does not touch the stored
        /// speeds.
        /// </summary>
        private void play_button_Click(object sender, RoutedEventArgs e) {
            port.Write("" + UART_PLAY_SONG);
        }
    }
}
