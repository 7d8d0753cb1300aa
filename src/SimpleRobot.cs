/*
 * Connects to a robot simulation controller, creates and equips one robot, then steers it in an
 * endless control loop. Each pass reads the robot's position and heading and asks which robots it
 * can sense. With none in view it drives to random waypoints while sweeping its sensor. Otherwise
 * it turns toward the first sensed robot, holds a range of about 5 to 6 m and fires when charged.
 * An optional graphics link mirrors the field, robot, waypoint and enemy as shapes. If the loop
 * throws while health is zero, the robot taunts its killer; any other error is printed.
 */
using System;
using VecNet;

namespace SimpleRobotNet
{
    class SimpleRobot
    {
        /// <summary>
        /// Shared generator used only by RandomBetween when picking waypoints.
        /// </summary>
        static private Random m_random = new Random();
        /// <summary>
        /// Fixed shape ids let each SetToRectangle or SetToCircle call replace the same drawn shape
        /// on every pass, and let Remove hide it; the four values must stay distinct.
        /// </summary>
        static private int GRAPHIC_ID_PLAYING_FIELD = 1;
        static private int GRAPHIC_ID_ROBOT = 2;
        static private int GRAPHIC_ID_SEARCH_TARGET = 3;
        static private int GRAPHIC_ID_ENEMY = 4;

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                String remote_host = "localhost";
                bool graphics = false;
                // Arguments come as flag/value pairs, for example "/s host /d 1", so an odd count
                // means some flag lacks its value.
                if (args.Length % 2 != 0)
                    throw new Exception("Expected an even number of arguments");
                for (int i=0; i<args.Length; i+=2)
                {
                    // A non-numeric /d value makes int.Parse throw, which the outer catch reports.
                    if (args[i] == "/s")
                        remote_host = args[i+1];
                    else if (args[i] == "/d")
                        graphics = (int.Parse(args[i+1]) != 0);
                    else
                        throw new Exception("Invalid argument " + args[i]);
                }
                // The controller uses port 9386 on the /s host, while graphics always go to local
                // port 9387 whatever /s says.
                ControllerNet.Controller controller = new ControllerNet.Controller();
                controller.Connect(remote_host, 9386);
                // The graphics object is always created, but it is only connected or drawn to when
                // the /d flag is nonzero.
                GraphicsNet.Graphics graphics_interface = new GraphicsNet.Graphics();
                if (graphics)
                    graphics_interface.Connect("localhost", 9387);

                double width = 0, length = 0;
                controller.GetPlayingFieldSize(ref width, ref length);
                Console.WriteLine("Playing field size is {0}m x {1}m", width, length);
                // The field is drawn centred on the origin, matching the -width/2..width/2
                // waypoint range used in the loop.
                if (graphics)
                    graphics_interface.SetToRectangle(GRAPHIC_ID_PLAYING_FIELD, new Vec(0, 0), width, length, 0, 4, 0,0,139);
                
                // Setup order matters: the robot is created, named and equipped before
                // EnterSimulation starts the run.
                int robotId = controller.CreateRobot();
                Console.WriteLine("Robot ID is {0}", robotId);
                controller.SetName("Simple Robot C#");
                controller.SetOwner("Alex");
                controller.SetColour(0, 0, 255);

                Console.WriteLine("Robot has ${0} to spend on equipment", controller.GetMoney());
                controller.PurchaseEngine(2.0, 50.0);
                controller.PurchaseSensor(10.0, 60.0, 40.0);
                controller.PurchaseBattery(50.0);
                controller.PurchaseTurret(0.0, 0.0);
                controller.PurchaseWeapon(2.0, 4.0, 2.0, 3.0);
                controller.PurchaseSolarPanel(1.0);
                Console.WriteLine("Robot has ${0} remaining after purchasing equipment", controller.GetMoney());
                controller.EnterSimulation();
                
                // The target starts at the robot's own position, so the first pass is under 1 m
                // away and picks a random waypoint at once.
                Vec target_pos = controller.GetPosition();
                int num_kills = 0;
                try
                {
                    Console.WriteLine("\nUse ctrl+C to stop\n");
                    while (true)
                    {
                        Vec pos = controller.GetPosition();
                        double orientation = controller.GetOrientation();
                        if (graphics)
                            graphics_interface.SetToRectangle(GRAPHIC_ID_ROBOT, pos, 1, 0.6, orientation, 1, 0,0,255);
                        System.Collections.ArrayList sensed_robots = controller.GetSensedRobots();
                        if (sensed_robots.Count == 0)
                        {
                            Vec direction = target_pos - pos;
                            if (direction.Length() < 1)
                            {
                                // Waypoints keep a 2 m margin from each edge; for example, width
                                // 20 gives x in [-8, 8).
                                target_pos.x = RandomBetween(-(width/2-2), width/2-2);
                                target_pos.y = RandomBetween(-(length/2-2), length/2-2);
                                Console.WriteLine("New target position is {0:f1}, {1:f1}", target_pos.x, target_pos.y);
                                direction = target_pos - pos;
                            }
                            double desired_orientation = direction.GetAngle();
                            controller.SetDesiredOrientation(desired_orientation);
                            // This wraps the heading error into [-π, π) so the sign gives the
                            // shorter turn; for example, desired 3.0 and current -3.0 give 6.0,
                            // which becomes about -0.28.
                            double angle_diff = desired_orientation - orientation;
                            if (angle_diff < -Math.PI)
                                angle_diff += 2.0 * Math.PI;
                            else if (angle_diff >= Math.PI)
                                angle_diff -= 2.0 * Math.PI;
                            // The robot drives only when within 5 degrees of the target heading;
                            // otherwise throttle 0 leaves it turning in place.
                            if (Math.Abs(angle_diff) < 5.0 * Math.PI / 180.0)
                                controller.SetThrottle(100);
                            else
                                controller.SetThrottle(0);
                            // Each pass asks for the sensor to rotate a further quarter turn from
                            // where it is, sweeping the surroundings.
                            controller.SetDesiredSensorOrientation(controller.GetSensorOrientation()+Math.PI/2);
                            if (graphics)
                            {
                                graphics_interface.SetToCircle(GRAPHIC_ID_SEARCH_TARGET, target_pos, 1, 1, 50,200,50);
                                graphics_interface.Remove(GRAPHIC_ID_ENEMY);
                            }
                        }
                        else
                        {
                            // Only the first sensed robot is tracked, whatever else is in view.
                            ControllerNet.SensedRobot target = sensed_robots[0] as ControllerNet.SensedRobot;
                            Vec direction = target.m_Position - pos;
                            double desired_orientation = direction.GetAngle();
                            controller.SetDesiredOrientation(desired_orientation);
                            double angle_diff = desired_orientation - orientation;
                            if (angle_diff < -Math.PI)
                                angle_diff += 2.0 * Math.PI;
                            else if (angle_diff >= Math.PI)
                                angle_diff -= 2.0 * Math.PI;
                            if (Math.Abs(angle_diff) < 5.0 * Math.PI / 180.0)
                            {
                                double distance = direction.Length();
                                // Range bands: under 5 m it backs off, from 5 m to under 6 m it
                                // stops, and otherwise it closes in.
                                if (distance < 5)
                                    controller.SetThrottle(-100);
                                else if (distance < 6)
                                    controller.SetThrottle(0);
                                else
                                    controller.SetThrottle(100);
                                // It fires only when aligned within 5 degrees, closer than 6 m,
                                // and holding a weapon charge of at least 100.
                                if (distance < 6 && controller.GetWeaponCharge() >= 100)
                                    controller.FireWeapon();
                            }
                            else
                                controller.SetThrottle(0);
                            // The sensor is set to the target's bearing relative to the robot's
                            // current heading, without the wrapping applied to angle_diff.
                            controller.SetDesiredSensorOrientation(desired_orientation-orientation);
                            if (graphics)
                            {
                                graphics_interface.SetToCircle(GRAPHIC_ID_ENEMY, target.m_Position, 0.5, 1, 255,0,0);
                                graphics_interface.Remove(GRAPHIC_ID_SEARCH_TARGET);
                            }
                        }
                        // The robot taunts once each time the kill count changes from the last
                        // value seen.
                        int new_num_kills = controller.GetNumKills();
                        if (num_kills != new_num_kills)
                        {
                            controller.Taunt("Woohoo I killed somebody!");
                            num_kills = new_num_kills;
                        }
                    }
                }
                catch(Exception e)
                {
                    // The loop ends only by an exception; zero or negative health counts as being
                    // destroyed, and any other error is rethrown to the outer handler.
                    if (controller.GetHealth() <= 0)
                    {
                        int killed_by_id = 0;
                        String owner = null, name = null;
                        // GetKiller fills the killer's id, owner and name through the ref
                        // parameters; only owner and name are used.
                        controller.GetKiller(ref killed_by_id, ref owner, ref name);
                        controller.Taunt("I don't like you "+owner+" / "+name+" !!");
                    }
                    else
                        throw e;
                }
            }
            catch (Exception e) 
            {
                // Connection, argument and rethrown loop errors all end here, and Main returns
                // after printing.
                Console.WriteLine("An exception occurred: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// Uniform value in [lowerBound, upperBound), since NextDouble returns a value in [0, 1).
        /// </summary>
        static private double RandomBetween(double lowerBound, double upperBound)
        {
            return lowerBound + m_random.NextDouble()*(upperBound-lowerBound);
        }
    }
}
