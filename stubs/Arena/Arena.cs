// A stand-in for the simulation server (port 9386) and the graphics viewer (port 9387) that
// SimpleRobot talks to: the plain rules of shared/design.md, nothing more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

class Robot
{
    public int m_id, m_kills;
    public String m_owner, m_name;
    public double m_money = 1000, m_health = 100, m_x, m_y, m_orientation, m_desired_orientation, m_throttle, m_sensor, m_charge;
    public bool m_in_field;
    public Robot m_killer;
}

class Arena
{
    static private double m_width, m_length;
    static private DateTime m_last_step = DateTime.Now;
    static private List<Robot> m_robots = new List<Robot>();
    static private Random m_random = new Random();
    static private Dictionary<String, String> m_shapes = new Dictionary<String, String>();

    static void Main(string[] args)
    {
        m_width = args.Length == 2 ? Number(args[0]) : 40;
        m_length = args.Length == 2 ? Number(args[1]) : 40;
        TcpListener simulation = new TcpListener(IPAddress.Loopback, 9386), viewer = new TcpListener(IPAddress.Loopback, 9387);
        simulation.Start();
        viewer.Start();
        Console.WriteLine("Arena listening on 127.0.0.1 ports 9386 (simulation) and 9387 (viewer), field {0}m x {1}m", m_width, m_length);
        new Thread(() => Accept(viewer, View)).Start();
        new Thread(Show).Start();
        Accept(simulation, Serve);
    }

    static private double Number(String text)
    {
        return double.Parse(text, CultureInfo.InvariantCulture);
    }

    static private void Accept(TcpListener listener, Action<StreamReader, StreamWriter> serve)
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() =>
            {
                using (client)
                    try
                    {
                        serve(new StreamReader(client.GetStream()), new StreamWriter(client.GetStream()) { AutoFlush = true });
                    }
                    catch (IOException)
                    {
                    }
            }).Start();
        }
    }

    static private void View(StreamReader reader, StreamWriter writer)
    {
        for (String line; (line = reader.ReadLine()) != null; )
        {
            String[] fields = line.Split('\t');
            lock (m_shapes)
            {
                if (fields[0] == "Remove")
                    m_shapes.Remove(fields[1]);
                else
                    m_shapes[fields[1]] = line;
            }
        }
    }

    static private void Show()
    {
        while (true)
        {
            Thread.Sleep(1000);
            lock (m_shapes)
                foreach (String line in m_shapes.Values)
                    Console.WriteLine("Viewer: " + line);
        }
    }

    static private void Serve(StreamReader reader, StreamWriter writer)
    {
        Robot robot = null;
        for (String line; (line = reader.ReadLine()) != null; )
        {
            String reply;
            lock (m_robots)
            {
                try
                {
                    Step();
                    reply = "OK" + Answer(ref robot, line.Split('\t'));
                }
                catch (Exception e)
                {
                    reply = "ERR\t" + e.Message;
                }
            }
            writer.Write(reply + "\n");
        }
    }

    static private void Step()
    {
        DateTime now = DateTime.Now;
        double seconds = (now - m_last_step).TotalSeconds;
        m_last_step = now;
        foreach (Robot robot in m_robots.Where(Living))
        {
            double turn = Math.IEEERemainder(robot.m_desired_orientation - robot.m_orientation, 2 * Math.PI);
            robot.m_orientation = Math.IEEERemainder(robot.m_orientation + Math.Clamp(turn, -Math.PI * seconds, Math.PI * seconds), 2 * Math.PI);
            double distance = robot.m_throttle / 20 * seconds;
            robot.m_x = Math.Clamp(robot.m_x + distance * Math.Cos(robot.m_orientation), -m_width / 2, m_width / 2);
            robot.m_y = Math.Clamp(robot.m_y + distance * Math.Sin(robot.m_orientation), -m_length / 2, m_length / 2);
            robot.m_charge = Math.Min(100, robot.m_charge + 50 * seconds);
        }
    }

    static private bool Living(Robot robot)
    {
        return robot.m_in_field && robot.m_health > 0;
    }

    static private IEnumerable<Robot> Sensed(Robot robot)
    {
        return m_robots.Where(other => other != robot && Living(robot) && Living(other) && double.Hypot(other.m_x - robot.m_x, other.m_y - robot.m_y) <= 10);
    }

    static private String Values(params object[] values)
    {
        return String.Concat(values.Select(value => "\t" + Convert.ToString(value, CultureInfo.InvariantCulture)));
    }

    static private String Answer(ref Robot robot, String[] request)
    {
        String name = request[0];
        if (name == "GetPlayingFieldSize")
            return Values(m_width, m_length);
        if (name == "CreateRobot")
        {
            robot = new Robot { m_id = m_robots.Count + 1 };
            m_robots.Add(robot);
            return Values(robot.m_id);
        }
        if (robot.m_health <= 0 && name != "GetHealth" && name != "GetKiller" && name != "Taunt")
            throw new Exception("Robot is dead");
        if (name.StartsWith("Purchase"))
            robot.m_money -= request.Skip(1).Sum(Number);
        else if (name == "SetName")
            robot.m_name = request[1];
        else if (name == "SetOwner")
            robot.m_owner = request[1];
        else if (name == "EnterSimulation")
        {
            robot.m_in_field = true;
            robot.m_x = (m_random.NextDouble() - 0.5) * m_width;
            robot.m_y = (m_random.NextDouble() - 0.5) * m_length;
        }
        else if (name == "SetDesiredOrientation")
            robot.m_desired_orientation = Number(request[1]);
        else if (name == "SetThrottle")
            robot.m_throttle = Number(request[1]);
        else if (name == "SetDesiredSensorOrientation")
            robot.m_sensor = Number(request[1]);
        else if (name == "FireWeapon" && robot.m_charge >= 100)
        {
            robot.m_charge = 0;
            Robot target = Sensed(robot).FirstOrDefault();
            if (target != null && (target.m_health -= 25) <= 0)
            {
                target.m_killer = robot;
                robot.m_kills++;
            }
        }
        else if (name == "Taunt")
            Console.WriteLine("Robot {0} ({1} / {2}) says: {3}", robot.m_id, robot.m_owner, robot.m_name, request[1]);
        return name switch
        {
            "GetMoney" => Values(robot.m_money),
            "GetPosition" => Values(robot.m_x, robot.m_y),
            "GetOrientation" => Values(robot.m_orientation),
            "GetSensedRobots" => Values(Sensed(robot).SelectMany(other => new object[] { other.m_x, other.m_y }).ToArray()),
            "GetSensorOrientation" => Values(robot.m_sensor),
            "GetWeaponCharge" => Values(robot.m_charge),
            "GetNumKills" => Values(robot.m_kills),
            "GetHealth" => Values(robot.m_health),
            "GetKiller" => Values(robot.m_killer.m_id, robot.m_killer.m_owner, robot.m_killer.m_name),
            _ => "",
        };
    }
}
