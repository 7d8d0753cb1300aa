/*
 * Client for a line-based TCP protocol that controls one robot in a simulation server. Each public
 * method sends a command name and its arguments through Call, then turns the reply fields into
 * numbers, vectors or strings. Connect must run first, because every other method uses the reader
 * and writer it creates over one shared stream. Each method blocks until the server answers, and a
 * server error or a closed connection is thrown as an Exception.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using VecNet;

namespace ControllerNet
{
    /// <summary>
    /// Holds only the position of a robot reported by GetSensedRobots.
    /// </summary>
    public class SensedRobot
    {
        public Vec m_Position;
    }

    public class Controller
    {
        private StreamReader m_reader;
        private StreamWriter m_writer;

        public void Connect(String host, int port)
        {
            NetworkStream stream = new TcpClient(host, port).GetStream();
            m_reader = new StreamReader(stream);
            // AutoFlush sends each request at once; without it, Call would block in ReadLine
            // waiting for the reply to a request still held in the buffer.
            m_writer = new StreamWriter(stream) { AutoFlush = true };
        }

        private String[] Call(params object[] request)
        {
            // Fields are formatted with the invariant culture and joined by tabs, so
            // SetColour(255, 0, 0) sends SetColour, 255, 0 and 0 separated by tabs and ended by a
            // newline, and 0.5 is written as 0.5 whatever the machine's locale.
            m_writer.Write(String.Join("\t", Array.ConvertAll(request, field => Convert.ToString(field, CultureInfo.InvariantCulture))) + "\n");
            // Exactly one reply line is read for each request, which keeps replies paired with
            // their requests; ReadLine gives null only once the server has closed the stream.
            String reply = m_reader.ReadLine();
            if (reply == null)
                throw new Exception("The simulation server closed the connection");
            String[] fields = reply.Split('\t');
            if (fields[0] == "ERR")
                throw new Exception(fields[1]);
            // The status field stays at index 0, so callers read their values from index 1 on.
            return fields;
        }

        private static double Number(String field)
        {
            // Uses the invariant culture to match the formatting in Call; a field that is not a
            // number throws FormatException.
            return double.Parse(field, CultureInfo.InvariantCulture);
        }

        private double CallForNumber(String name)
        {
            return Number(Call(name)[1]);
        }

        public void GetPlayingFieldSize(ref double width, ref double length)
        {
            String[] fields = Call("GetPlayingFieldSize");
            width = Number(fields[1]);
            length = Number(fields[2]);
        }

        public int CreateRobot()
        {
            // The id arrives as a double, and the cast truncates it toward zero.
            return (int)CallForNumber("CreateRobot");
        }

        public void SetName(String name)
        {
            Call("SetName", name);
        }

        public void SetOwner(String owner)
        {
            Call("SetOwner", owner);
        }

        public void SetColour(int red, int green, int blue)
        {
            Call("SetColour", red, green, blue);
        }

        public double GetMoney()
        {
            return CallForNumber("GetMoney");
        }

        public void PurchaseEngine(double power, double maxSpeed)
        {
            Call("PurchaseEngine", power, maxSpeed);
        }

        public void PurchaseSensor(double range, double fieldOfView, double turnRate)
        {
            Call("PurchaseSensor", range, fieldOfView, turnRate);
        }

        public void PurchaseBattery(double capacity)
        {
            Call("PurchaseBattery", capacity);
        }

        public void PurchaseTurret(double turnRate, double arc)
        {
            Call("PurchaseTurret", turnRate, arc);
        }

        public void PurchaseWeapon(double damage, double range, double chargeRate, double reloadTime)
        {
            Call("PurchaseWeapon", damage, range, chargeRate, reloadTime);
        }

        public void PurchaseSolarPanel(double power)
        {
            Call("PurchaseSolarPanel", power);
        }

        public void EnterSimulation()
        {
            Call("EnterSimulation");
        }

        public Vec GetPosition()
        {
            String[] fields = Call("GetPosition");
            return new Vec(Number(fields[1]), Number(fields[2]));
        }

        public double GetOrientation()
        {
            return CallForNumber("GetOrientation");
        }

        public ArrayList GetSensedRobots()
        {
            String[] fields = Call("GetSensedRobots");
            ArrayList robots = new ArrayList();
            // After the status, the values come as flat x, y pairs: a reply of OK, 1, 2, 3, 4
            // gives robots at (1, 2) and (3, 4), a bare OK gives an empty list, and the i + 1
            // bound skips an unpaired trailing field.
            for (int i = 1; i + 1 < fields.Length; i += 2)
                robots.Add(new SensedRobot { m_Position = new Vec(Number(fields[i]), Number(fields[i + 1])) });
            return robots;
        }

        public void SetDesiredOrientation(double orientation)
        {
            Call("SetDesiredOrientation", orientation);
        }

        public void SetThrottle(double throttle)
        {
            Call("SetThrottle", throttle);
        }

        public void SetDesiredSensorOrientation(double orientation)
        {
            Call("SetDesiredSensorOrientation", orientation);
        }

        public double GetSensorOrientation()
        {
            return CallForNumber("GetSensorOrientation");
        }

        public double GetWeaponCharge()
        {
            return CallForNumber("GetWeaponCharge");
        }

        public void FireWeapon()
        {
            Call("FireWeapon");
        }

        public int GetNumKills()
        {
            return (int)CallForNumber("GetNumKills");
        }

        public void Taunt(String text)
        {
            Call("Taunt", text);
        }

        public double GetHealth()
        {
            return CallForNumber("GetHealth");
        }

        public void GetKiller(ref int id, ref String owner, ref String name)
        {
            // The reply carries id, owner and name in fields 1 to 3, which are written to the
            // three ref arguments.
            String[] fields = Call("GetKiller");
            id = (int)Number(fields[1]);
            owner = fields[2];
            name = fields[3];
        }
    }
}
