/*
 * Sends drawing commands to a viewer over a write-only TCP connection, in the same tab-separated,
 * newline-ended format as the robot controller. No reply is ever read, so calls do not wait for
 * the viewer, and Connect must run first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using VecNet;

namespace GraphicsNet
{
    public class Graphics
    {
        private StreamWriter m_writer;

        public void Connect(String host, int port)
        {
            m_writer = new StreamWriter(new TcpClient(host, port).GetStream()) { AutoFlush = true };
        }

        private void Send(params object[] fields)
        {
            m_writer.Write(String.Join("\t", Array.ConvertAll(fields, field => Convert.ToString(field, CultureInfo.InvariantCulture))) + "\n");
        }

        public void SetToRectangle(int id, Vec position, double width, double length, double orientation, double lineWidth, int red, int green, int blue)
        {
            // The position is flattened into its x and y fields, in that order, right after the
            // id.
            Send("SetToRectangle", id, position.x, position.y, width, length, orientation, lineWidth, red, green, blue);
        }

        public void SetToCircle(int id, Vec position, double radius, double lineWidth, int red, int green, int blue)
        {
            Send("SetToCircle", id, position.x, position.y, radius, lineWidth, red, green, blue);
        }

        public void Remove(int id)
        {
            Send("Remove", id);
        }
    }
}
