// Stand-in for the Tremol fiscal printer that the app's Fiscal/TremolPrinter.cs drives over TCP
// (conex WIFI). It listens on 127.0.0.1, takes the handshake (password + 0x0A, 0x09, 0x09 0x04),
// checks each request frame `02 LEN SEQ CMD DATA CSh CSl 0A` (LEN = len(DATA) + 0x23, CS = XOR of
// LEN..DATA sent as two nibbles 0x30 + n) and answers an ACK `06 SEQ E1 E2 CSh CSl 0A` (E1 E2 =
// '0' '0' when done) or a data frame with ';'-separated fields. It keeps its own state (open
// receipt, daily totals, receipt and Z numbers, drawer cash) and prints each receipt and report
// on its paper (a TextWriter; the program's standard output).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FiscalPrinter
{
    public sealed class Device : IDisposable
    {
        public const string DefaultPassword = "0000";
        const int NrPlati = 10;
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        readonly TcpListener listener;
        readonly TextWriter paper;
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly List<string> printed = new List<string>();
        readonly List<byte[]> frames = new List<byte[]>();
        readonly object stare = new object();
        volatile bool running = true;

        public int Port { get; }
        public string Password { get; }
        /// <summary>Out of paper: printing commands are refused with error '1'.</summary>
        public bool PaperOut { get; set; }
        /// <summary>More than 24 h since the last Z: receipts and cash are refused with ';' until a Z report.</summary>
        public bool ZRequired { get; set; }
        /// <summary>Request frames whose length or checksum did not match (answered with NAK 0x15).</summary>
        public int BadFrames { get; private set; }

        // Device identity and set-up.
        public string Serial { get; set; } = "ZK100001";
        public string FiscalSerial { get; set; } = "4000100001";
        public string Cif { get; set; } = "RO123456";
        public string[] Header { get; } = { "MAGAZIN TEST SRL", "STR. MARE 1 OTOPENI" };
        public string[] PaymentNames { get; } = { "Numerar", "Card", "Credit", "Tichete masa", "Tichete valorice", "Voucher", "Plata moderna", "Avans", "Alte plati", "Valuta" };
        public double[] VatRates { get; } = { 19, 9, 5, 0, 0, 0, 0, 0 };

        // Counters.
        public int LastReceipt { get; private set; }
        public double LastReceiptValue { get; private set; }
        public int LastZ { get; private set; }
        public double Drawer { get; private set; }
        public bool DrawerOpened { get; private set; }

        // Day since the last Z.
        readonly double[] dayPlati = new double[NrPlati];
        readonly double[] dayVat = new double[8];
        int dayBonuri, dayCif, dayVoid, dayDisc;
        double dayCifV, dayVoidV, dayDiscV, cashIn, cashOut;
        int cashInC, cashOutC;
        readonly List<(int nr, DateTime dat, double total)> zIstoric = new List<(int, DateTime, double)>();

        // Open receipt: 0 none, 1 fiscal, 2 non-fiscal.
        int bonTip;
        string bonCif = "";
        readonly List<string> bonLinii = new List<string>();
        readonly double[] bonVat = new double[8];
        readonly double[] bonPlati = new double[NrPlati];
        double bonTotal, bonVoid;
        int bonVoidC;

        Device(int port, string password, TextWriter paper)
        {
            Password = password;
            this.paper = paper;
            // Only connections from the same machine are accepted here, while the device itself
            // answers over the network.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Own threads, not the thread pool: the stand-in phone waits for pool work to end.
            new Thread(AcceptLoop) { IsBackground = true, Name = "FiscalPrinter" }.Start();
        }

        /// <summary>Starts the device on 127.0.0.1; port 0 takes a free port (see Port).</summary>
        public static Device Start(int port = 0, string password = DefaultPassword, TextWriter paper = null)
            => new Device(port, password, paper);

        public void Stop()
        {
            running = false;
            listener.Stop();
            lock (clients)
            {
                foreach (var c in clients) c.Dispose();
                clients.Clear();
            }
        }

        public void Dispose() => Stop();

        /// <summary>Every receipt and report printed so far, one text each.</summary>
        public IReadOnlyList<string> Printed { get { lock (printed) return printed.ToList(); } }

        /// <summary>Every well-formed request frame received, as sent.</summary>
        public IReadOnlyList<byte[]> Frames { get { lock (frames) return frames.ToList(); } }

        void AcceptLoop()
        {
            while (running)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (clients) clients.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true, Name = "FiscalPrinter client" }.Start();
            }
        }

        void Serve(TcpClient c)
        {
            try
            {
                using (c)
                {
                    var s = c.GetStream();
                    var buf = new byte[4096];
                    var pending = new List<byte>();
                    bool autentificat = false;
                    while (running)
                    {
                        int n = s.Read(buf, 0, buf.Length);
                        if (n <= 0) return;
                        pending.AddRange(buf.Take(n));
                        while (pending.Count > 0)
                        {
                            byte[] rasp;
                            if (!autentificat)
                            {
                                int lf = pending.IndexOf(0x0A);
                                if (lf < 0) break;
                                var pass = Encoding.Latin1.GetString(pending.Take(lf).ToArray());
                                pending.RemoveRange(0, lf + 1);
                                if (!pass.Equals(Password))
                                {
                                    s.Write(new byte[] { 0x15, 0x0A });
                                    return;
                                }
                                autentificat = true;
                                rasp = new byte[] { 0x06, 0x0A };
                            }
                            else if (pending[0] == 0x09)
                            {
                                // 0x09 is a ping; 0x09 0x04 asks for the state byte.
                                if (pending.Count > 1 && pending[1] == 0x04)
                                {
                                    pending.RemoveRange(0, 2);
                                    lock (stare) rasp = new byte[] { (byte)(0x80 | (bonTip == 1 ? 0x02 : bonTip == 2 ? 0x01 : 0) | (PaperOut ? 0x04 : 0)), 0x0A };
                                }
                                else
                                {
                                    pending.RemoveAt(0);
                                    rasp = new byte[] { 0x06, 0x0A };
                                }
                            }
                            else if (pending[0] == 0x02)
                            {
                                int lf = pending.IndexOf(0x0A);
                                if (lf < 0) break;
                                var frame = pending.Take(lf + 1).ToArray();
                                pending.RemoveRange(0, lf + 1);
                                rasp = Frame(frame);
                            }
                            else
                            {
                                pending.RemoveAt(0);
                                continue;
                            }
                            s.Write(rasp);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        static byte Xor(IEnumerable<byte> b) => b.Aggregate((byte)0, (a, x) => (byte)(a ^ x));

        static byte[] Nibbles(byte cs) => new[] { (byte)(0x30 + (cs >> 4)), (byte)(0x30 + (cs & 0x0F)) };

        /// <summary>True when the frame's length byte and checksum match its content.</summary>
        public static bool FrameOk(byte[] f)
        {
            if (f.Length < 7 || f[0] != 0x02 || f[f.Length - 1] != 0x0A) return false;
            if (f[1] != (byte)(f.Length - 7 + 0x23)) return false;
            var cs = Nibbles(Xor(f.Skip(1).Take(f.Length - 4)));
            return f[f.Length - 3] == cs[0] && f[f.Length - 2] == cs[1];
        }

        byte[] Frame(byte[] f)
        {
            if (!FrameOk(f))
            {
                BadFrames++;
                return new byte[] { 0x15, 0x0A };
            }
            lock (frames) frames.Add(f);
            byte seq = f[2], cmd = f[3];
            var data = Encoding.Latin1.GetString(f, 4, f.Length - 7);
            Raspuns r;
            lock (stare) r = Exec(cmd, data);
            if (r.Date == null)
            {
                var b = new List<byte> { 0x06, seq, (byte)r.E1, (byte)r.E2 };
                b.AddRange(Nibbles(Xor(b.Skip(1))));
                b.Add(0x0A);
                return b.ToArray();
            }
            var d = new List<byte> { 0x02, (byte)(r.Date.Length + 0x23), seq, cmd };
            d.AddRange(r.Date);
            d.AddRange(Nibbles(Xor(d.Skip(1))));
            d.Add(0x0A);
            return d.ToArray();
        }

        struct Raspuns
        {
            public char E1, E2;
            public byte[] Date;
        }

        static Raspuns Ack(char e1 = '0', char e2 = '0') => new Raspuns { E1 = e1, E2 = e2 };
        static Raspuns Date(params string[] campuri) => new Raspuns { Date = Encoding.Latin1.GetBytes(string.Join(";", campuri)) };
        static string F(double v) => v.ToString("0.00", IC);
        static double D(string s) { double.TryParse(s?.Trim(), NumberStyles.Float, IC, out var v); return v; }
        static int I(string s) { int.TryParse(s?.Trim(), NumberStyles.Integer, IC, out var v); return v; }

        // Error codes of the first status character.
        const char HartieLipsa = '1', BonFiscalDeschis = '4', RestPlata = '5', BonNefiscalDeschis = '6', PlataInregistrata = '7', NecesarZ = ';', ConditiiInsuficiente = '?';

        Raspuns Exec(byte cmd, string data)
        {
            var p = data.Split(';');
            switch (cmd)
            {
                case 32: return new Raspuns { Date = Status() };
                case 96: return Date(Serial);
                case 97: return Date(FiscalSerial, Cif, "1");
                case 98: return Date(VatRates.Select(v => F(v) + "%").ToArray());
                case 100: return Date(PaymentNames);
                // This is the host machine's clock; the device reports its own clock.
                case 104: return Date(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss", IC));
                case 105:
                    {
                        int n = I(p.Length > 1 ? p[1] : "1");
                        return Date("H", n.ToString(IC), n >= 1 && n <= Header.Length ? Header[n - 1] : "");
                    }
                case 109: return Date(dayVat.Select(F).ToArray());
                case 110:
                    switch (p[0])
                    {
                        // Amounts on hand by payment type: the cash one takes the day's cash in and out.
                        case "0": return Date(new[] { "0" }.Concat(dayPlati.Select((v, i) => F(i == 0 ? v + cashIn - cashOut : v))).ToArray());
                        case "1": return Date("1", dayBonuri.ToString(IC), dayCif.ToString(IC), F(dayCifV), dayDisc.ToString(IC), F(dayDiscV), dayVoid.ToString(IC), F(dayVoidV));
                        case "2": return Date(new[] { "2", F(cashIn) }.Concat(Enumerable.Repeat(F(0), NrPlati - 1)).Concat(new[] { cashInC.ToString(IC) }).ToArray());
                        case "3": return Date(new[] { "3", F(cashOut) }.Concat(Enumerable.Repeat(F(0), NrPlati - 1)).Concat(new[] { cashOutC.ToString(IC) }).ToArray());
                    }
                    return Ack('0', '4');
                case 113: return Date(LastReceipt.ToString(IC), F(LastReceiptValue), DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss", IC));
                case 115: return Date(zIstoric.Count > 0 ? zIstoric[zIstoric.Count - 1].dat.ToString("dd-MM-yyyy HH:mm", IC) : "", LastZ.ToString(IC));
                case 48: return DeschideBon(p);
                case 49: return Vanzare(p, false);
                case 60: return Vanzare(p, true);
                case 51: return Subtotal(p);
                case 53:
                    if (bonTip != 1) return Ack(ConditiiInsuficiente);
                    {
                        int t = I(p[0]);
                        if (t < 0 || t >= NrPlati) return Ack('0', '4');
                        bonPlati[t] += D(p.Length > 2 ? p[2] : "0");
                        return Ack();
                    }
                case 54:
                    if (bonTip != 1) return Ack(ConditiiInsuficiente);
                    bonPlati[0] += Math.Max(0, Math.Round(bonTotal - bonPlati.Sum(), 2));
                    return InchideBon();
                case 55:
                    if (bonTip != 1) return Ack(ConditiiInsuficiente);
                    bonLinii.Add(data.TrimEnd());
                    return Ack();
                case 56:
                    if (bonTip != 1) return Ack(ConditiiInsuficiente);
                    if (Math.Round(bonTotal - bonPlati.Sum(), 2) > 0) return Ack(RestPlata);
                    return InchideBon();
                case 57:
                    if (bonTip != 1) return Ack(ConditiiInsuficiente);
                    if (bonPlati.Sum() > 0) return Ack(PlataInregistrata);
                    bonLinii.Add("*** BON ANULAT ***");
                    Print("BON FISCAL ANULAT", bonLinii);
                    bonTip = 0;
                    return Ack();
                case 38:
                    if (bonTip != 0) return Ack(bonTip == 1 ? BonFiscalDeschis : BonNefiscalDeschis);
                    if (PaperOut) return Ack(HartieLipsa);
                    BonNou(2);
                    return Ack();
                case 39:
                    if (bonTip != 2) return Ack(ConditiiInsuficiente);
                    Print("BON NEFISCAL", bonLinii);
                    bonTip = 0;
                    return Ack();
                case 42:
                    if (data.Length == 0)
                    {
                        // No text: the drawer opens.
                        DrawerOpened = true;
                        Print("SERTAR", new[] { "Sertar deschis" });
                        return Ack();
                    }
                    if (bonTip != 2) return Ack(ConditiiInsuficiente);
                    bonLinii.Add(data.Split('\t')[0]);
                    return Ack();
                case 59: return Sume(p);
                case 124: return p[0] == "Z" ? RaportZ() : Raport("RAPORT X", RaportZi());
                case 125: return Raport("RAPORT OPERATORI", new[] { "Operator 1: " + dayBonuri + " bonuri, " + F(dayPlati.Sum()) });
                case 118: return Raport("RAPORT DEPARTAMENTE", dayVat.Select((v, i) => "Departament " + (char)('A' + i) + ": " + F(v)).Where((l, i) => dayVat[i] != 0).DefaultIfEmpty("Fara vanzari"));
                case 120:
                case 121:
                    {
                        int s = I(p[0]), e = I(p.Length > 1 ? p[1] : "");
                        if (s < 1 || e < s) return Ack(ConditiiInsuficiente);
                        // The detailed and summary reports print the same single line per Z and
                        // differ only in their title, whereas the device's detailed report gives
                        // more.
                        return Raport((cmd == 120 ? "RAPORT PERIODIC DETALIAT" : "RAPORT PERIODIC SUMAR") + " Z " + s + "-" + e,
                            zIstoric.Where(z => z.nr >= s && z.nr <= e).Select(z => "Z " + z.nr + " " + z.dat.ToString("dd-MM-yyyy", IC) + " " + F(z.total)).DefaultIfEmpty("Fara rapoarte Z"));
                    }
                case 122:
                case 123:
                    {
                        if (p.Length < 2 || !DateTime.TryParseExact(p[0], "ddMMyy", IC, DateTimeStyles.None, out var s) || !DateTime.TryParseExact(p[1], "ddMMyy", IC, DateTimeStyles.None, out var e) || e < s)
                            return Ack(ConditiiInsuficiente);
                        return Raport((cmd == 122 ? "RAPORT PERIODIC DETALIAT" : "RAPORT PERIODIC SUMAR") + " " + s.ToString("dd-MM-yyyy", IC) + " - " + e.ToString("dd-MM-yyyy", IC),
                            zIstoric.Where(z => z.dat.Date >= s && z.dat.Date <= e).Select(z => "Z " + z.nr + " " + F(z.total)).DefaultIfEmpty("Fara rapoarte Z"));
                    }
            }
            // Unknown command.
            return Ack('0', '1');
        }

        /// <summary>
        /// Seven status bytes, bit 7 always set: byte 1 bit 0 paper end, bit 2 Z required;
        /// byte 2 bit 0 non-fiscal receipt open, bit 1 fiscal receipt open.
        /// </summary>
        byte[] Status()
        {
            var st = Enumerable.Repeat((byte)0x80, 7).ToArray();
            if (PaperOut) st[1] |= 0x01;
            if (ZRequired) st[1] |= 0x04;
            if (bonTip == 2) st[2] |= 0x01;
            if (bonTip == 1) st[2] |= 0x02;
            return st;
        }

        void BonNou(int tip)
        {
            bonTip = tip;
            bonCif = "";
            bonLinii.Clear();
            Array.Clear(bonVat);
            Array.Clear(bonPlati);
            bonTotal = bonVoid = 0;
            bonVoidC = 0;
        }

        Raspuns DeschideBon(string[] p)
        {
            if (bonTip != 0) return Ack(bonTip == 1 ? BonFiscalDeschis : BonNefiscalDeschis);
            // PaperOut and ZRequired are only flags that the host sets. Nothing here senses the
            // paper or counts the 24 hours since the last Z, as the device does by itself.
            if (PaperOut) return Ack(HartieLipsa);
            if (ZRequired) return Ack(NecesarZ);
            BonNou(1);
            if (p.Length > 5 && p[4] == "1") bonCif = p[5];
            if (bonCif.Length > 0) bonLinii.Add("CIF CLIENT: " + bonCif);
            return Ack();
        }

        /// <summary>"name;V;price*qty[,amount][:percent]"; a storno (60) has a negative price.</summary>
        Raspuns Vanzare(string[] p, bool storno)
        {
            if (bonTip != 1) return Ack(ConditiiInsuficiente);
            if (p.Length < 3 || p[1].Length != 1 || p[1][0] < 'A' || p[1][0] > 'H') return Ack('0', '4');
            var pc = p[2];
            double discM = 0, discP = 0;
            int iP = pc.IndexOf(':');
            if (iP >= 0) { discP = D(pc.Substring(iP + 1)); pc = pc.Substring(0, iP); }
            int iM = pc.IndexOf(',');
            if (iM >= 0) { discM = D(pc.Substring(iM + 1)); pc = pc.Substring(0, iM); }
            var pq = pc.Split('*');
            double pret = D(pq[0]), cant = pq.Length > 1 ? D(pq[1]) : 1;
            double val = Math.Round(pret * cant, 2);
            // The percentage is of the line's amount, signed as given, on a sale and on a storno alike.
            double disc = Math.Round(discM + Math.Abs(val) * discP / 100, 2);
            val = Math.Round(val + disc, 2);
            int g = p[1][0] - 'A';
            bonVat[g] += val;
            bonTotal = Math.Round(bonTotal + val, 2);
            bonLinii.Add(p[0].TrimEnd() + " " + F(cant) + " x " + F(pret) + " " + p[1] + "  " + F(val) + (disc != 0 ? " (disc " + F(disc) + ")" : ""));
            if (storno)
            {
                bonVoid += -val;
                bonVoidC++;
            }
            else if (disc != 0)
            {
                dayDisc++;
                dayDiscV += -disc;
            }
            return Ack();
        }

        /// <summary>"print;disp[:-percent][,-amount]": a discount on the subtotal; answers the amount left to pay.</summary>
        Raspuns Subtotal(string[] p)
        {
            if (bonTip != 1) return Ack(ConditiiInsuficiente);
            var d = p.Length > 1 ? p[1] : "";
            double disc = 0;
            int iP = d.IndexOf(':');
            int iM = d.IndexOf(',');
            if (iP >= 0) disc = Math.Round(bonTotal * D(d.Substring(iP + 1)) / 100, 2);
            else if (iM >= 0) disc = D(d.Substring(iM + 1));
            if (disc != 0)
            {
                // Spread over the VAT groups in proportion.
                var tot = bonTotal;
                for (int i = 0; i < bonVat.Length; i++)
                    if (tot != 0) bonVat[i] += Math.Round(disc * bonVat[i] / tot, 2);
                bonTotal = Math.Round(bonTotal + disc, 2);
                bonLinii.Add("DISCOUNT SUBTOTAL " + F(disc));
                dayDisc++;
                dayDiscV += -disc;
            }
            bonLinii.Add("SUBTOTAL " + F(bonTotal));
            return Date(F(Math.Round(bonTotal - bonPlati.Sum(), 2)), F(bonTotal));
        }

        Raspuns InchideBon()
        {
            LastReceipt++;
            LastReceiptValue = bonTotal;
            dayBonuri++;
            for (int i = 0; i < NrPlati; i++) dayPlati[i] += bonPlati[i];
            // Change is given in cash.
            double rest = Math.Round(bonPlati.Sum() - bonTotal, 2);
            if (rest > 0) dayPlati[0] -= rest;
            for (int i = 0; i < bonVat.Length; i++) dayVat[i] += bonVat[i];
            if (bonCif.Length > 0) { dayCif++; dayCifV += bonTotal; }
            dayVoid += bonVoidC;
            dayVoidV += bonVoid;
            Drawer += bonPlati[0] - Math.Max(0, rest);
            var l = new List<string>(bonLinii) { "TOTAL " + F(bonTotal) };
            for (int i = 0; i < NrPlati; i++)
                if (bonPlati[i] != 0) l.Add(PaymentNames[i].ToUpperInvariant() + " " + F(bonPlati[i]));
            if (rest > 0) l.Add("REST " + F(rest));
            l.Add("BON FISCAL NR. " + LastReceipt + "  Z " + (LastZ + 1));
            Print("BON FISCAL", l);
            bonTip = 0;
            return Ack();
        }

        /// <summary>"1;pass;0;amount@": a positive amount goes in the drawer, a negative one out.</summary>
        Raspuns Sume(string[] p)
        {
            if (bonTip != 0) return Ack(bonTip == 1 ? BonFiscalDeschis : BonNefiscalDeschis);
            if (PaperOut) return Ack(HartieLipsa);
            if (ZRequired) return Ack(NecesarZ);
            double v = D(p.Length > 3 ? p[3].TrimEnd('@') : "");
            if (v == 0) return Ack('0', '4');
            if (v < 0 && Drawer + v < 0) return Ack('0', '8');
            Drawer += v;
            if (v > 0) { cashIn += v; cashInC++; } else { cashOut += -v; cashOutC++; }
            Print(v > 0 ? "INTRODUCERE NUMERAR" : "EXTRAGERE NUMERAR", new[] { "SUMA " + F(Math.Abs(v)), "NUMERAR IN SERTAR " + F(Drawer) });
            return Ack();
        }

        IEnumerable<string> RaportZi()
        {
            var l = new List<string> { "BONURI FISCALE " + dayBonuri };
            for (int i = 0; i < NrPlati; i++) l.Add(PaymentNames[i].ToUpperInvariant() + " " + F(dayPlati[i]));
            for (int i = 0; i < dayVat.Length; i++) if (dayVat[i] != 0) l.Add("TVA " + (char)('A' + i) + " " + F(VatRates[i]) + "% " + F(dayVat[i]));
            l.Add("INTRODUS " + F(cashIn) + "  EXTRAS " + F(cashOut));
            l.Add("NUMERAR IN SERTAR " + F(Drawer));
            return l;
        }

        Raspuns Raport(string titlu, IEnumerable<string> linii)
        {
            if (bonTip != 0) return Ack(bonTip == 1 ? BonFiscalDeschis : BonNefiscalDeschis);
            if (PaperOut) return Ack(HartieLipsa);
            Print(titlu, linii);
            return Ack();
        }

        Raspuns RaportZ()
        {
            var r = Raport("RAPORT Z NR. " + (LastZ + 1), RaportZi());
            if (r.E1 != '0') return r;
            LastZ++;
            // The Z history, the counters and the day's totals live only in memory and start again
            // from zero with each Start. The device keeps them in its fiscal memory.
            zIstoric.Add((LastZ, DateTime.Now, dayPlati.Sum()));
            Array.Clear(dayPlati);
            Array.Clear(dayVat);
            dayBonuri = dayCif = dayVoid = dayDisc = cashInC = cashOutC = 0;
            dayCifV = dayVoidV = dayDiscV = cashIn = cashOut = 0;
            ZRequired = false;
            return r;
        }

        void Print(string titlu, IEnumerable<string> linii)
        {
            var sb = new StringBuilder();
            sb.AppendLine("----------------------------------------");
            foreach (var h in Header) sb.AppendLine(h);
            sb.AppendLine("CIF " + Cif);
            sb.AppendLine(titlu);
            foreach (var l in linii) sb.AppendLine(l);
            sb.AppendLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss", IC) + "  " + FiscalSerial);
            sb.AppendLine("----------------------------------------");
            var text = sb.ToString();
            lock (printed) printed.Add(text);
            if (paper != null)
            {
                lock (paper)
                {
                    paper.Write(text);
                    paper.Flush();
                }
            }
        }
    }
}
