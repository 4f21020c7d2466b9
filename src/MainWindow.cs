/*
 * Shows the live position of a tracked device as a small square marker and walks the user through
 * a room calibration with one button. A 20 ms timer reads the current TrackingData from
 * Communication.acc into td, moves the live marker and caches x and y. The button's Tag holds the
 * step number. Step 0 checks that tracking is available, step 1 calls Communication.Calibrate, and
 * steps 2 to 5 each record the cached position as one corner and leave a blue marker there. After
 * the fourth corner the eight coordinates are written to a file and Communication.Success is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.IO;
using System.Windows.Threading;

namespace RoomCalibration
{
    public partial class MainWindow : Window
    {
        private bool                                hmdPresent = false;
        /// <summary>
        /// Template marker taken out of the scene; it is never drawn itself, only cloned by
        /// newPoint.
        /// </summary>
        private Model3D                             point;
        private DispatcherTimer                     timer;
        private List<GeometryModel3D>               points = new List<GeometryModel3D>();
        private GeometryModel3D                     p;
        /// <summary>
        /// Last position seen by the timer; the button steps record these cached values rather than
        /// reading the tracker again.
        /// </summary>
        private double                              x, y;
        private TrackingData                        td;
        /// <summary>
        /// Flat list with two floats per corner in the order x, y; a full run holds eight values.
        /// </summary>
        private List<float>                         calr_points = new List<float>();

        public MainWindow()
        {
            InitializeComponent();

            // Clone the scene's third child as the marker template, then remove it so the template
            // itself does not stay visible; Freezable.Clone gives each copy its own mesh, so
            // moving one marker leaves the others in place.
            point = modelgroup.Children[2].Clone();

            modelgroup.Children.RemoveAt(2);
            
            label.Content = "Press button to start room calibration.";
            // Tag 0 is the first step of the state machine in StartButton_Click.
            startButton.Tag = 0;
            startButton.Click += new RoutedEventHandler(StartButton_Click);

            // p is the live marker that Timer_Tick keeps moving to the tracked position.
            p = newPoint();

            // Without a connection no timer runs, td keeps its default values and the button is
            // disabled, so no step can start.
            if (Communication.Connect())
            {
                timer = new DispatcherTimer();
                timer.Tick += new EventHandler(Timer_Tick);
                timer.Interval = new TimeSpan(0, 0, 0, 0, 20); // 20 milliseconds
                timer.Start();
            }
            else
            {
                label.Content = "Error in room setup app. Close dialog and try again.";
                startButton.IsEnabled = false;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Reads one TrackingData from offset 0 of the shared view on each tick, every 20 ms.
            Communication.acc.Read<TrackingData>(0, out td);
            movePoint(p, new Vector3D(td.x, td.y, 0));
            x = td.x;
            y = td.y;
        }

        private GeometryModel3D newPoint()
        {
            GeometryModel3D g = (GeometryModel3D)point.Clone();
            modelgroup.Children.Add(g);
            return g;
        }

        private void movePoint(GeometryModel3D p, Vector3D to)
        {
            // Rewrites the first four mesh vertices as a 0.1 by 0.1 square centred on the target
            // at z 0, so the mesh needs at least four positions. For example, to = (1, 2) gives
            // the corners (0.95, 1.95), (0.95, 2.05), (1.05, 1.95) and (1.05, 2.05).
            MeshGeometry3D m = (MeshGeometry3D)p.Geometry;

            m.Positions[0] = new Point3D(-0.05 + to.X, -0.05 + to.Y, 0);
            m.Positions[1] = new Point3D(-0.05 + to.X, 0.05 + to.Y, 0);
            m.Positions[2] = new Point3D(0.05 + to.X, -0.05 + to.Y, 0);
            m.Positions[3] = new Point3D(0.05 + to.X, 0.05 + to.Y, 0);
        }

        /// <summary>
        /// The cast requires the marker's material to be a DiffuseMaterial; any other material
        /// throws InvalidCastException.
        /// </summary>
        private void setColor(GeometryModel3D p, Brush c)
        {
            ((DiffuseMaterial)p.Material).Brush = c;
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            int check;
            switch ((int)(startButton.Tag))
            {
                case 0:
                    {
                        check = 0;

                        if (check == 0)
                        {
                            // no hmd found earlier, but now we have
                            if (!hmdPresent)
                            {
                                hmdPresent = true;
                            }
                        }

                        if (check == 0)
                        {
                            // When tracking is -1, break leaves the switch with Tag still 0, so
                            // the next press retries this step.
                            if (td.tracking == -1)
                            {
                                label.Content = "Selected tracker has not positional information.\nChoose available positional tracking and try again (icon in task bar).";
                                break;
                            }

                            // remove previously allocated markers
                            for (int i = 0; i < points.Count; i++)
                            {
                                // Removes the blue corner markers of a previous run, so a restart
                                // begins with an empty scene apart from the live marker.
                                modelgroup.Children.Remove(points[i]);
                            }

                            points.Clear();

                            label.Content = "Put HMD on the ground at the room center. And press 'Next' button.";
                            startButton.Content = "Next";
                            startButton.Tag = 1;
                        }
                        else
                        {
                            label.Content = "HMD not found !";
                        }
                    }
                    break;
                case 1:
                    {
                        // this triggers safezone like reset, new coordinate system fixation could be necessary!

                        // clear calibration points
                        calr_points.Clear();

                        // The recorded corners are cleared first, so the file written in step 5
                        // only ever holds the corners of this run.
                        Communication.Calibrate();

                        // The label uses Tag before the increment: at Tag 1 it asks for corner 1
                        // and moves on to Tag 2.
                        label.Content = "Go to " + ((int)(startButton.Tag)) + ". corner and press 'Next' button.";
                        startButton.Tag = ((int)(startButton.Tag)) + 1;
                    }
                    break;
                case 2:
                case 3:
                case 4:
                    {
                        // Each press records the previous request. For example, a press at Tag 2
                        // stores corner 1 and asks for corner 2, and a press at Tag 4 stores
                        // corner 3 and asks for corner 4.
                        points.Add(newPoint());
                        setColor(points[points.Count - 1], Brushes.Blue);
                        movePoint(points[points.Count - 1], new Vector3D(x, y, 0));
                        calr_points.Add((float)x);
                        calr_points.Add((float)y);

                        label.Content = "Go to " + ((int)(startButton.Tag)) + ". corner and press 'Next' button.";
                        startButton.Tag = ((int)(startButton.Tag)) + 1;
                    }
                    break;
                case 5:
                    {
                        // Tag 5 stores the fourth corner and resets Tag to 0, so the Restart press
                        // runs step 0 again and clears the markers.
                        points.Add(newPoint());
                        setColor(points[points.Count - 1], Brushes.Blue);
                        movePoint(points[points.Count - 1], new Vector3D(x, y, 0));
                        label.Content = "Calibration complete. Press 'Restart' button to repeat or close the window.";
                        startButton.Content = "Restart";
                        startButton.Tag = 0;

                        calr_points.Add((float)x);
                        calr_points.Add((float)y);

                        storeCalibration();
                        Communication.Success();
                    }
                    break;
            }
        }

        private void storeCalibration()
        {
            // File.Create overwrites any earlier file, and it throws if the folder under
            // CommonApplicationData does not exist. The layout is eight 4-byte floats: x1, y1, x2,
            // y2, x3, y3, x4, y4.
            BinaryWriter writer = new BinaryWriter(File.Create(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\elletor\\calr"));

            for (int i = 0; i < calr_points.Count; i++)
            {
                writer.Write(calr_points[i]);
            }

            writer.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            Communication.CloseComm();
        }
    }
}
