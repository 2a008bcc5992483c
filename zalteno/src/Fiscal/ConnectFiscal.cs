using zalteno.Models;
using zalteno.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Xamarin.Forms;

namespace zalteno.Fiscal
{
    /// <summary>
    /// Transport under the fiscal printer drivers: the connection of the adm_echipamente row
    /// (conex WIFI = TCP client to ipcasa:portconex), one request/reply exchange per ExecComand,
    /// the parsed reply (RS, Size, ErrConExec, STATUS) and what the driver read from the device.
    /// Serial and Bluetooth have no device on this platform: opening them fails with an alert.
    /// </summary>
    public class ConnectFiscal
    {
        protected int MAX_PACKET_SIZE = 1024;
        /// <summary>Milliseconds of one wait step for a reply.</summary>
        protected int Interval = 300;
        /// <summary>Number of Interval steps a reply is waited for.</summary>
        protected int Wait = 22;

        private TcpClient Client;
        private NetworkStream Stream;

        public bool IsPortOpen { get; private set; }
        public bool ErrConExec { get; protected set; } = true;
        public string[] RS { get; protected set; } = new string[] { };
        public int Size { get; protected set; }
        public byte[] STATUS { get; set; } = new byte[8];

        public string Seriecasa { get; protected set; } = "";
        public string SerieFiscala { get; protected set; } = "";
        public string CifCliFisc { get; protected set; } = "";
        public string ClientFisc { get; protected set; } = "";
        public string AdrCliFisc { get; protected set; } = "";
        public bool Istvareg { get; protected set; }
        public string NRZ { get; set; } = "0";
        public string NRBON { get; set; } = "0";
        public bool IsCloseItems { get; set; }
        public double RestPlata { get; set; }
        public double TotalBonVal { get; set; }
        public List<TvaList> ListTva { get; protected set; } = new List<TvaList>();
        public List<TvaList> FormeList { get; protected set; } = new List<TvaList>();

        public void OpenConect(AdmPeriferic ech)
        {
            CloseConect();
            if (ech == null || !"WIFI".Equals(ech.conex))
            {
                CheckRasp("-1", "Conexiunea " + ech?.conex + " nu este disponibila pe acest echipament");
                return;
            }
            try
            {
                Client = new TcpClient();
                if (!Client.ConnectAsync(ech.ipcasa, ech.portconex).Wait(Wait * Interval))
                {
                    throw new TimeoutException("timp expirat");
                }
                Client.ReceiveTimeout = Wait * Interval;
                Stream = Client.GetStream();
                IsPortOpen = true;
            }
            catch (Exception e)
            {
                CloseConect();
                CheckRasp("-1", "Nu se poate conecta la " + ech.ipcasa + ":" + ech.portconex + " (" + (e.InnerException ?? e).Message + ")");
            }
        }

        public void CloseConect()
        {
            IsPortOpen = false;
            Stream?.Dispose();
            Client?.Dispose();
            Stream = null;
            Client = null;
        }

        /// <summary>
        /// Sends the bytes and returns the reply, which ends with 0x0A; an empty array when the
        /// device did not answer within Wait steps or the connection is gone.
        /// </summary>
        public byte[] ExecComand(byte[] b)
        {
            var rasp = new List<byte>();
            if (!IsPortOpen)
            {
                return rasp.ToArray();
            }
            try
            {
                Client.ReceiveTimeout = Wait * Interval;
                Stream.Write(b, 0, b.Length);
                var buf = new byte[MAX_PACKET_SIZE];
                while (rasp.Count == 0 || rasp[rasp.Count - 1] != 0x0A)
                {
                    var n = Stream.Read(buf, 0, buf.Length);
                    if (n <= 0)
                    {
                        CloseConect();
                        break;
                    }
                    rasp.AddRange(buf.Take(n));
                }
            }
            catch (IOException)
            {
                // No answer in time: what came so far is returned.
            }
            catch (Exception)
            {
                CloseConect();
            }
            return rasp.ToArray();
        }

        protected void ResetRas()
        {
            ErrConExec = true;
            RS = new string[] { };
            Size = 0;
        }

        protected void SetRaspuns(string[] r)
        {
            RS = r;
            Size = r.Length;
            CheckRasp("0");
        }

        /// <summary>
        /// Records the device's return code: "0" clears ErrConExec, any other code keeps it set
        /// and goes to the alert list with its text.
        /// </summary>
        protected void CheckRasp(string cod, string mesaj = "")
        {
            ErrConExec = !cod.Equals("0");
            DependencyService.Get<AlerteCLass>()?.SetRC(cod, mesaj);
        }

        /// <summary>
        /// Bit bit of status byte b of the last command 32 reply.
        /// </summary>
        protected bool GetStatusBitBol(int b, int bit)
        {
            if (STATUS == null || STATUS.Length <= b)
            {
                return false;
            }
            return (STATUS[b] & (1 << bit)) != 0;
        }

        /// <summary>
        /// Characters go out as single bytes, as WritePacket sends them.
        /// </summary>
        protected void ToAnsi(string s, byte[] b, int start)
        {
            for (int i = 0; i < s.Length; i++)
            {
                b[start + i] = (byte)s[i];
            }
        }

        protected string ToUnicode(byte[] b, int start, int len)
        {
            return new string(b.Skip(start).Take(len).Select(x => (char)x).ToArray());
        }

        protected int ToInt(string s)
        {
            int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v);
            return v;
        }

        protected double ToDouble(string s)
        {
            double.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v);
            return v;
        }

        protected string FormatDouble(double d, int dec)
        {
            return d.ToString("F" + dec.ToString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the date with the first pattern and writes it with the second; a date that does
        /// not parse is returned as given.
        /// </summary>
        protected string FormatData(string d, string din, string spre)
        {
            if (DateTime.TryParseExact(d?.Trim(), din, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
            {
                return dt.ToString(spre, CultureInfo.InvariantCulture);
            }
            return d;
        }

        /// <summary>
        /// Keeps the number in a device field ("19.00%" gives "19.00"); with virg a decimal
        /// comma becomes a point.
        /// </summary>
        protected string ReplaceNumb(string s, bool virg)
        {
            if (virg)
            {
                s = s.Replace(',', '.');
            }
            return new string(s.Where(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
        }
    }
}
