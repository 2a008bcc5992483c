/*
 * Drives a fiscal printer over the serial link in the ConnectFiscal base class, using a framed
 * request/reply protocol. Every operation goes through CustomCommand: WritePacket builds the
 * frame, ExecComand sends it up to three times, and ReadDataSerial parses each reply into the
 * shared response fields (RS, Size, STATUS, ErrConExec). Callers read those fields right after
 * each call, and the next command overwrites them. The constructor opens the port and runs a
 * password handshake. InitCasa must then run to load identity, payment names, VAT rates and the Z
 * number, and to close any receipt left open. A sale runs DeschideBon, AdaugaArticol per line,
 * Subtotal, AddPlata and InchideBonFiscal, while reports go through ExecRap or ExecRapAdv.
 */
using zalteno.Models;
using zalteno.Services;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zalteno.Fiscal
{
    public class TremolPrinter : ConnectFiscal
    {
        /// <summary>
        /// Shared context: ECH supplies port settings and the password, ALERT receives user alerts
        /// and flags, DB receives the payment, VAT and Z-report writes, and USR and SOC supply ids
        /// for the Z record.
        /// </summary>
        private DataStore CNX;
        /// <summary>
        /// Becomes true only at the end of InitCasa; a failed first identity read leaves it false.
        /// </summary>
        public bool IsInit;
        public FiscEchip R = new FiscEchip();
        private int CMD;
        /// <summary>
        /// Attempt counter for the current command, reset to 0 per command; ReadDataSerial forces
        /// it to 4 on a status reply so the resend loop stops at once.
        /// </summary>
        private int Incercari;
        /// <summary>
        /// The two status characters from the last acknowledgement frame; 48, 48 ("00") means no
        /// error, and anything else is mapped to alerts by ReadErrors.
        /// </summary>
        private byte[] STE { get; set; } = new byte[2];
        /// <summary>
        /// Sequence byte carried by each packet; ResetCustomCmd increments it before use and wraps
        /// anything past 127 back to 32, so it stays within 32..127 and the first packet uses 33.
        /// </summary>
        private int MPacketSeq = 32;
        private bool executaz;
        private string OPUSER = "1";
        /// <summary>
        /// Operator password, padded to four characters in commands 48 and 59, e.g. "0" is sent as
        /// "0   ".
        /// </summary>
        private string OPPASS = "0";

        /// <summary>
        /// Opens the port and runs the handshake immediately, so constructing the object already
        /// talks to the device; on failure only an alert is raised, and InitCasa later returns
        /// false because the port is closed.
        /// </summary>
        public TremolPrinter(DataStore con)
        {
            MAX_PACKET_SIZE = 3909;
            CNX = con;
            Interval = 300;
            DeschideConexiune();
        }

        public void DeschideConexiune()
        {
            base.OpenConect(CNX.ECH);

            // If the port did not open, the handshake is skipped entirely.
            if (!IsPortOpen)
            {
                CNX.ALERT.CreateAlert("Erore Conectare la echipamentul fiscal !", TipuriAlert.Danger);
                return;
            }

            ConnectTremol();
        }

        /// <summary>
        /// Handshake: sends the configured password as ANSI bytes terminated by a line feed (10),
        /// then the single byte 9, then the pair 9, 4, discarding each reply. Wait is 10 only for
        /// these exchanges and 22 afterwards for normal commands.
        /// </summary>
        private void ConnectTremol()
        {
            base.Wait = 10;

            // One extra byte is reserved for the terminator; a 4-character password gives a 5-byte
            // buffer with 10 at index 4.
            byte[] b = new byte[CNX.ECH.parola.Length + 1];
            base.ToAnsi(CNX.ECH.parola, b, 0);
            b[b.Length - 1] = 10;
            b = base.ExecComand(b);

            b = new byte[1] { 9 };
            b = base.ExecComand(b);

            b = new byte[2] { 9, 4 };
            b = base.ExecComand(b);

            base.Wait = 22;
        }

        /// <summary>
        /// Clears the previous command's response state before a new one (ResetRas, an eight-byte
        /// zeroed STATUS, the attempt counter) and advances the sequence number so each packet
        /// carries a fresh value.
        /// </summary>
        private void ResetCustomCmd(int cmd)
        {
            CMD = cmd;
            base.ResetRas();
            base.STATUS = new byte[8];
            Incercari = 0;
            MPacketSeq++;
            if (MPacketSeq > 127)
            {
                MPacketSeq = 32;
            }
        }

        /// <summary>
        /// Single entry point for every device command. The packet is built once and resent
        /// unchanged while ErrConExec stays set, at most three times, and results land in the base
        /// response fields instead of a return value. Any exception is caught and ignored, so
        /// callers judge the outcome only by ErrConExec, Size and RS.
        /// </summary>
        private void CustomCommand(int cmd, string data)
        {
            try
            {
                ResetCustomCmd(cmd);
                byte[] b = WritePacket(cmd, data);
                while (Incercari < 3 && ErrConExec)
                {
                    ReadDataSerial(ExecComand(b));
                    // Commands 55 and 113, used for receipt text lines and the last-receipt read,
                    // pause 200 ms after every attempt.
                    if (cmd == 55 || cmd == 113)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                    Incercari++;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Declared async but contains no await, so it runs synchronously and returns a completed
        /// task. If command 96 fails or returns nothing it returns false without setting IsInit;
        /// later reads are best effort, each field set only when its reply is long enough, and the
        /// tables, Z number and status are refreshed before IsInit becomes true.
        /// </summary>
        public async Task<bool> InitCasa()
        {
            if (!base.IsPortOpen)
            {
                return false;
            }
            CustomCommand(96, "");
            if (!ErrConExec && Size > 0)
            {
                Seriecasa = RS[0];
            }
            else
            {
                return false;
            }

            CustomCommand(97, "");
            // Needs at least three fields: fiscal serial, CIF and a VAT flag that is true only for
            // the exact text "1".
            if (!ErrConExec && Size > 2)
            {
                SerieFiscala = RS[0].Trim();
                CifCliFisc = RS[1].Trim();
                Istvareg = (RS[2].Equals("1"));
            }

            // Command 105 with "H;n" reads header line n; the reply counts only when its first
            // field echoes "H", and the text sits in the third field.
            CustomCommand(105, "H;1");
            if (Size > 2 && RS[0].Equals("H"))
            {
                ClientFisc = RS[2].Trim();
            }

            CustomCommand(105, "H;2");
            if (Size > 2 && RS[0].Equals("H"))
            {
                AdrCliFisc = RS[2].Trim();
            }

            CustomCommand(104, "");

            GetFormePlata();
            GetCoteTva();
            SetNrZ();
            // Runs last: it reads the status bits, closes any receipt left open and refreshes the
            // paper-end and Z-time flags.
            ReadStatus();

            IsInit = true;

            return IsInit;
        }

        /// <summary>
        /// Builds one request frame of exactly data.Length + 7 bytes: 0x02, a length byte of data
        /// length plus 35, the sequence byte, the command byte, the data, two checksum characters
        /// and a line feed. Example: command 96, no data, sequence 33 gives 02 23 21 60; the
        /// checksum 0x23^0x21^0x60 = 0x62 is encoded as '6' '2', followed by 0A.
        /// </summary>
        private byte[] WritePacket(int cmd, string data)
        {
            var count = 0;
            var checksum = 0;
            var b = new byte[data.Length + 7];

            b[count++] = 02;
            b[count++] = (byte)(data.Length + 35);
            b[count++] = (byte)MPacketSeq;
            b[count++] = (byte)cmd;

            for (int i = 0; i < data.Length; ++i)
            {
                // Each char is cast straight to a byte, so only the low eight bits of each
                // character are sent.
                b[count++] = (byte)data[i];
            }

            // The checksum is the XOR of every byte after the leading 0x02 up to the end of the
            // data.
            for (int i = 1; i < count; ++i)
            {
                checksum = checksum ^ b[i];
            }

            // Each nibble is added to 48, so 0..9 give '0'..'9' and 10..15 give ':'..'?', not hex
            // letters.
            b[count++] = (byte)(((checksum >> 4) & 0x0F) + 48);
            b[count++] = (byte)(((checksum) & 0x0F) + 48);
            b[count++] = 0x0A;

            return b;
        }

        /// <summary>
        /// Parses one reply into the shared state, by first byte: 0x02 carries data, 0x06 is an
        /// acknowledgement with two status characters, and any other byte or an empty buffer is a
        /// transmission error with code "-2".
        /// </summary>
        private void ReadDataSerial(byte[] buf)
        {
            if (buf.Length == 0)
            {
                CheckRasp("-2", "Eroare Transmisie");
                return;
            }
            var nrbytes = buf.Length;
            var count = 0;
            // Assumed layout: four header bytes, the data, two checksum bytes and one terminator,
            // so the data is the total minus 7 and the checksum starts three bytes before the end.
            // A 12-byte reply holds 5 data bytes at indices 4..8.
            var stp = (nrbytes - 3);
            var endp = (nrbytes - 7);
            var b = buf[count++];
            var eop = buf[buf.Length - 1];
            if (b == 02)
            {
                var lp = buf[count++];
                var seq = buf[count++];
                var cmd = buf[count++];
                var rs = (buf.Skip(count).Take(endp)).ToArray();
                var cheksum = (buf.Skip(stp).Take(2)).ToArray();
                if (rs.Length > 0)
                {
                    // A reply to command 32 is the raw status block: it is stored as STATUS
                    // without splitting, and Incercari becomes 4 so CustomCommand's loop ends
                    // whatever ErrConExec says.
                    if (cmd == 32)
                    {
                        STATUS = rs;
                        Incercari = 4;
                        return;
                    }
                    // Other data is decoded to text, split on ';' and trimmed before going to
                    // SetRaspuns; e.g. "A;19.00 ;X" becomes "A", "19.00", "X".
                    SetRaspuns((Array.ConvertAll(ToUnicode(rs, 0, rs.Length).Split(';'), p => p.Trim())));
                }
            }
            else if (b == 06)
            {
                var seq = buf[count++];
                STE = (buf.Skip(count).Take(2)).ToArray();
                count = count + 2;
                var cheksum = (buf.Skip(count).Take(2)).ToArray();
                // A non-zero status while ErrConExec is still set returns early so the loop
                // resends; only on the third attempt (Incercari 2) are the characters turned into
                // alerts.
                if (STE[0] != 48 || STE[1] != 48)
                {
                    if (ErrConExec)
                    {
                        if (Incercari == 2)
                        {
                            ReadErrors();
                        }
                        return;
                    }
                }
                // A clean status, or a non-zero one once ErrConExec is already clear, reports code
                // "0" through CheckRasp.
                CheckRasp("0");
            }
            else
            {
                CheckRasp("-2", "Eroare Transmisie");
            }

        }

        /// <summary>
        /// Turns the two status characters into alerts. It does nothing while executaz is set or
        /// before the third attempt. The first character reports device state, and the second is
        /// checked only when the first reports no error ('0').
        /// </summary>
        private void ReadErrors()
        {
            if (executaz)
            {
                return;
            }

            if (Incercari != 2)
            {
                return;
            }

            // First-character values 49..63 each map to one condition. Paper end (49) and Z-time
            // required (59) set flags on the alert service instead of raising an alert. The code
            // is passed as the byte's decimal text, e.g. 50 gives "50".
            switch (STE[0])
            {
                case 49:
                    {
                        CNX.ALERT.SetHartieFinis = true;
                        break;
                    }
                case 50:
                    {
                        CheckRasp(STE[0].ToString(), "Registers overflow");
                        break;
                    }
                case 51:
                    {
                        CheckRasp(STE[0].ToString(), "Clock failure or incorrect date&time");
                        break;
                    }
                case 52:
                    {
                        CheckRasp(STE[0].ToString(), "Opened fiscal receipt");
                        break;
                    }
                case 53:
                    {
                        CheckRasp(STE[0].ToString(), "Payment residue account");
                        break;
                    }
                case 54:
                    {
                        CheckRasp(STE[0].ToString(), "Opened non-fiscal receipt");
                        break;
                    }
                case 55:
                    {
                        CheckRasp(STE[0].ToString(), "Registered payment but receipt is not closed");
                        break;
                    }
                case 56:
                    {
                        CheckRasp(STE[0].ToString(), "Fiscal memory failure");
                        break;
                    }
                case 57:
                    {
                        CheckRasp(STE[0].ToString(), "Incorrect password");
                        break;
                    }
                case 58:
                    {
                        CheckRasp(STE[0].ToString(), "Missing external display");
                        break;
                    }
                case 59:
                    {
                        CNX.ALERT.SetZTime = true;
                        break;
                    }
                case 60:
                    {
                        CheckRasp(STE[0].ToString(), "Overheated printer thermal head");
                        break;
                    }
                case 61:
                    {
                        CheckRasp(STE[0].ToString(), "Interrupt power supply in fiscal receipt");
                        break;
                    }
                case 62:
                    {
                        CheckRasp(STE[0].ToString(), "Overflow EJ");
                        break;
                    }
                case 63:
                    {
                        CheckRasp(STE[0].ToString(), "Insufficient conditions");
                        break;
                    }
            }

            // The second character is checked only when the first is 48, so every alert from the
            // next switch carries the code "48". Only the listed values raise anything.
            if (STE[0] != 48)
            {
                return;
            }

            switch (STE[1])
            {
                case 49:
                    {
                        CheckRasp(STE[0].ToString(), "Invalid command");
                        break;
                    }
                case 50:
                    {
                        CheckRasp(STE[0].ToString(), "Illegal command");
                        break;
                    }
                case 52:
                    {
                        CheckRasp(STE[0].ToString(), "Syntax error");
                        break;
                    }
                case 53:
                    {
                        CheckRasp(STE[0].ToString(), "Input registers overflow");
                        break;
                    }
                case 54:
                    {
                        CheckRasp(STE[0].ToString(), "Zero input registers");
                        break;
                    }
                case 55:
                    {
                        CheckRasp(STE[0].ToString(), "Unavailable transaction for correction");
                        break;
                    }
                case 56:
                    {
                        CheckRasp(STE[0].ToString(), "Insufficient amount on hand");
                        break;
                    }
                case 57:
                    {
                        CheckRasp(STE[0].ToString(), "No access");
                        break;
                    }
            }
        }

        /// <summary>
        /// Turns bits of STATUS into two grouped messages, each line ending in "\n": serious
        /// conditions go into one Error alert, and near-full or low-paper conditions into one
        /// Warning alert. Each check passes a pair of enum values to GetStatusBitBol, and the
        /// paper-end and Z-time flags are also reset from the current bits. Nothing happens when
        /// STATUS is null.
        /// </summary>
        private void GetStatusBites()
        {
            var c1 = "";
            var c2 = "";
            if (base.STATUS != null)
            {
                CNX.ALERT.SetHartieFinis = GetStatusBitBol((int)TMSTA.RECEIPT_PAPER_END, (int)TMSF.HP_READ_STATUS);
                CNX.ALERT.SetZTime = GetStatusBitBol((int)TMSTA.RECEIPT_PAPER_END, (int)TMSF.ZTIME_REQUIRED);

                if (GetStatusBitBol((int)TMST.FISCAL_MEMORY_READING_MODE_ON, (int)TMSE.FISCAL_MEMORY_READ))
                {
                    c1 += "Memoria Fiscala in regim de citire !\n";
                }

                if (GetStatusBitBol((int)TMST.FISCAL_MEMORY_READING_MODE_ON, (int)TMSE.OVERHEAT))
                {
                    c1 += "Cap printare supraincalzit !\n";
                }

                if (GetStatusBitBol((int)TMST.FISCAL_MEMORY_READING_MODE_ON, (int)TMSE.STA_TIME_REGISTER))
                {
                    c1 += "Ora incorecta !\n";
                }

                if (GetStatusBitBol((int)TMST.FISCAL_MEMORY_READING_MODE_ON, (int)TMSE.STA_DATE_REGISTER))
                {
                    c1 += "Data incorecta !\n";
                }

                if (GetStatusBitBol((int)TMST.FISCAL_MEMORY_READING_MODE_ON, (int)TMSE.RAM_RESET))
                {
                    c1 += "Ram reset !\n";
                }


                if (GetStatusBitBol((int)TMST.FISCAL_MEMORY_READING_MODE_ON, (int)TMSE.CLOCK))
                {
                    c1 += "Eroare data si ora !\n";
                }

                if (GetStatusBitBol((int)TMSTA.RECEIPT_PAPER_END, (int)TMSF.WORKSPACE_FAILURE))
                {
                    c1 += "Registri overflow !\n";
                }

                if (GetStatusBitBol((int)TMSTo.REMITTO_STATUS, (int)TMSFo.EJ_OVERFLOW))
                {
                    c1 += "Jurnal Electronic plin !\n";
                }

                if (GetStatusBitBol((int)TMSTr.REMITTF_STATUS, (int)TMSFr.FIS_ABSENT))
                {
                    c1 += "Lipsa Memorie Fiscala !\n";
                }

                if (GetStatusBitBol((int)TMSTr.REMITTF_STATUS, (int)TMSFr.FIS_BAD))
                {
                    c1 += "Memorie Fiscala Defecta !\n";
                }

                if (GetStatusBitBol((int)TMSTr.REMITTF_STATUS, (int)TMSFr.FIS_OVR))
                {
                    c1 += "Memorie Fiscala Plina !\n";
                }

                if (GetStatusBitBol((int)TMSTkm.REMITTKM_STATUS, (int)TMSFkm.KM_REPAIR))
                {
                    c1 += "Juper service !\n";
                }

                if (GetStatusBitBol((int)TMST_NAP.STATUS_NSD_NAP, (int)TMSF_NAP.NAP_CERTIFICATE))
                {
                    c1 += "Lipsa certificat !\n";
                }

                if (GetStatusBitBol((int)TMST_NSD.STATUS_NAP_NSD, (int)TMSF_NSD.RESULT))
                {
                    c1 += "Lipsa rasuns SD card !\n";
                }

                if (GetStatusBitBol((int)TMST_NSD.STATUS_NAP_NSD, (int)TMSF_NSD.FORMAT))
                {
                    c1 += "Sd card gresit !\n";
                }

                if (GetStatusBitBol((int)TMSTo.REMITTO_STATUS, (int)TMSFo.EJ_FULL))
                {
                    c2 += "Jurnal Electronic aproape plin !\n";
                }

                if (GetStatusBitBol((int)TMSTr.REMITTF_STATUS, (int)TMSFr.FIS_FULL))
                {
                    c2 += "Memorie Fiscala aproape plina !\n";
                }

                if (GetStatusBitBol((int)TMST_HP.HP_STATUS, (int)TMSF_HP.PAPER_END))
                {
                    c2 += "Hartia proape de terminare !\n";
                }

                // An empty string means no condition of that group was found, so no alert is
                // raised for it.
                if (c1.Length > 0)
                {
                    CNX.ALERT.CreateAlert(c1, TipuriAlert.Error);
                }
                if (c2.Length > 0)
                {
                    CNX.ALERT.CreateAlert(c2, TipuriAlert.Warning);
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal built by
        /// concatenation, e.g. O'Neil becomes O''Neil; null is returned unchanged.
        /// </summary>
        private static string EscSql(string v)
        {
            return v == null ? v : v.Replace("'", "''");
        }

        /// <summary>
        /// Needs at least 9 fields, one per payment type. Each name is upper-cased and written to
        /// the adm_nomenc row tp0 to tp8 with the same index.
        /// </summary>
        private void GetFormePlata()
        {
            // The list is recreated before the read, so a failed command leaves it empty, not
            // holding the previous names.
            FormeList = new List<TvaList>();
            CustomCommand(100, "");
            // TPLT.MAXTPLT is 9, so at least nine fields are needed.
            if (!ErrConExec && Size >= (int)TPLT.MAXTPLT)
            {
                for (var i = 0; i < (int)TPLT.MAXTPLT; i++)
                {
                    var td = RS[i].Trim().ToUpper();
                    FormeList.Add(new TvaList { Uid = i, Den = td, Enabled = true });
                    CNX.DB.UpdateDb("UPDATE adm_nomenc SET valoare='" + EscSql(td) + "',disabled=0 WHERE tip='TIPPLATIPOS' AND denumire='tp" + i.ToString() + "'");
                }
            }
        }

        private void GetCoteTva()
        {
            var cotetva = new string[] { "A", "B", "C", "D", "E" };
            ListTva = new List<TvaList>();

            CustomCommand(98, "");
            // Requires more than MAXTVT (5) fields, so at least six, although only the first five
            // are read.
            if (!ErrConExec && Size > (int)TVT.MAXTVT)
            {
                for (int i = 0; i < (int)TVT.MAXTVT; i++)
                {
                    var td = ToDouble(ReplaceNumb(RS[i], true));
                    CNX.DB.UpdateDb("UPDATE adm_nomenc SET valoare='" + FormatDouble(td, 2) + "',disabled=0 WHERE tip='COTE TVA' AND denumire='" + cotetva[i] + "'");
                    ListTva.Add(new TvaList { Uid = i + 1, Indice = cotetva[i], Val = td, Enabled = true });
                }
            }
        }

        /// <summary>
        /// The second reply field is the last Z number and NRZ holds the next one, e.g. 41 gives
        /// "42"; on failure NRZ is unchanged.
        /// </summary>
        private void SetNrZ()
        {
            CustomCommand(115, "");

            if (!ErrConExec && Size > 1)
            {
                NRZ = (ToInt(RS[1]) + 1).ToString();
            }
        }

        /// <summary>
        /// Command 32 makes ReadDataSerial store the status block; since ResetCustomCmd zeroes
        /// STATUS, without a status reply these checks read zero bytes. An open non-fiscal receipt
        /// is closed first, then an open fiscal one is force-closed.
        /// </summary>
        private void ReadStatus()
        {
            CustomCommand(32, "");
            if (GetStatusBitBol((int)TM30TA.RECEIPT_OPENED, (int)TM30TF.NON_FISCAL))
            {
                InchideBonNefiscal(false);
            }
            if (GetStatusBitBol((int)TM30TA.RECEIPT_OPENED, (int)TM30TF.FISCAL))
            {
                InchideFortat();
            }

            CNX.ALERT.SetHartieFinis = GetStatusBitBol((int)TMSTA.RECEIPT_PAPER_END, (int)TMSF.HP_READ_STATUS);
            CNX.ALERT.SetZTime = GetStatusBitBol((int)TMSTA.RECEIPT_PAPER_END, (int)TMSF.ZTIME_REQUIRED);
        }

        /// <summary>
        /// Gathers the day's totals into a pos_inchideri row and, only if the insert succeeds,
        /// prints the Z report with command 124 "Z". Values are collected as "column='value',"
        /// pairs in p and later split on ',' and '=', so no value may contain either character.
        /// Each query adds its columns only when its reply is long enough; a short reply just
        /// leaves them out.
        /// </summary>
        private void FileRaport()
        {
            // NRZ already holds the next Z number, since SetNrZ adds one, so this is the number of
            // the report being issued.
            var nrz = ToInt(NRZ);
            var p = "nrz='" + nrz.ToString() + "',idop='"+ CNX.USR["id"] + "',idfirma='" + CNX.SOC["id"] + "',";
            var tVal = 0.00;
            var tPlataV = 0.00;
            var tPlataC = 0;

            CustomCommand(104, "");
            if (!ErrConExec && Size > 0)
            {
                // The first 16 characters are read as "dd-MM-yyyy HH:mm" and stored as "yyyy-MM-dd
                // HH:mm".
                var dat = RS[0];
                if (dat.Length > 16)
                {
                    dat = dat.Substring(0, 16);
                }
                p += "dat='" + EscSql(FormatData(dat, "dd-MM-yyyy HH:mm", "yyyy-MM-dd HH:mm")) + "',";
            }

            // Field 1 (value) and field 11 (count) of mode "2", minus those of mode "3", give
            // sumeV and sumeC; e.g. 150.00 and 3 minus 40.00 and 1 give 110.00 and 2.
            CustomCommand(110, "2");
            if (!ErrConExec && Size > 11)
            {
                tPlataV = tPlataV + ToDouble(RS[1]);
                tPlataC = tPlataC + ToInt(RS[11]);
            }

            CustomCommand(110, "3");
            if (!ErrConExec && Size > 11)
            {
                tPlataV = tPlataV - ToDouble(RS[1]);
                tPlataC = tPlataC - ToInt(RS[11]);
            }

            p += "sumeC='" + tPlataC.ToString() + "',sumeV='" + FormatDouble(tPlataV, 2) + "',";

            // Fields 1 to 9 of mode "0" become tp0 to tp8, with tp0 reduced by the net sumeV
            // above; e.g. 500.00 less 110.00 stores 390.00. The nine stored values add up to tVal,
            // which is saved as bonv.
            CustomCommand(110, "0");
            if (!ErrConExec && Size > 10)
            {
                for (int i = 1; i < 10; i++)
                {
                    var v = ToDouble(RS[i]);
                    if (i == 1)
                    {
                        v = v - tPlataV;
                    }
                    p += "tp" + (i - 1).ToString() + "='" + FormatDouble(v, 2) + "',";
                    tVal = tVal + v;
                }
            }

            // Field 1 goes to bon, fields 6 and 7 to void and voidv, and fields 2 and 3 to cif and
            // cifv.
            CustomCommand(110, "1");
            if (!ErrConExec && Size > 7)
            {
                p += "bon='" + ToInt(RS[1]).ToString() + "',bonv='" + FormatDouble(tVal, 2) + "',";
                p += "void='" + ToInt(RS[6]).ToString() + "',voidv='" + FormatDouble(ToDouble(RS[7]), 2) + "',";
                p += "cif='" + ToInt(RS[2]).ToString() + "',cifv='" + FormatDouble(ToDouble(RS[3]), 2) + "',";
            }

            // Fields 0 to 4 of command 109 become c1 to c5; they are free text, so they pass
            // through EscSql.
            CustomCommand(109, "");
            if (!ErrConExec && Size > 5)
            {
                p += "c1='" + EscSql(RS[0]) + "',c2='" + EscSql(RS[1]) + "',c3='" + EscSql(RS[2]) + "',c4='" + EscSql(RS[3]) + "',c5='" + EscSql(RS[4]) + "',";
            }

            // Splits the pairs back into a column list and a value list, keeping each value's
            // quotes. E.g. "nrz='42',idop='7'," yields "nrz,idop," and "'42','7',", giving
            // "(nrz,idop) VALUES ('42','7')"; the empty piece after the last comma has no '=' and
            // is skipped.
            var lm = p.Split(',');
            var l1 = "";
            var l2 = "";
            foreach(var g in lm)
            {
                if (g.Contains("="))
                {
                    var e = g.Split('=');
                    l1 += e[0] + ",";
                    l2 += e[1] + ",";
                }
            }

            var q = "(" + l1.TrimEnd(',') + ") VALUES (" + l2.TrimEnd(',') + ")";

            // INSERT OR REPLACE replaces a row that clashes on a unique constraint, so issuing the
            // same Z number again overwrites the stored row.
            if (CNX.DB.InsertToDb("INSERT OR REPLACE INTO pos_inchideri " + q) > 0)
            {
                CustomCommand(124, "Z");
                if (!ErrConExec)
                {
                    // NRZ advances only when the device accepts the Z command; a rejected print
                    // keeps the stored row but leaves NRZ as it was.
                    nrz++;
                    NRZ = nrz.ToString();
                }
            }
            else
            {
                CNX.ALERT.CreateAlert("EROARE LA EMITEREA RAPORTULI Z !\nINCERCATI DIN NOU", TipuriAlert.Warning);
            }
        }

        /// <summary>
        /// Picks the report by the last character of tip: "O", "D" and "X" send commands 125, 118
        /// and 124 with fixed data and write nothing, while any other ending runs FileRaport and
        /// prints a Z report. tip must not be null.
        /// </summary>
        public void ExecRap(string tip)
        {
            if (tip.EndsWith("O"))
            {
                CustomCommand(125, "X;0");
                return;
            }
            if (tip.EndsWith("D"))
            {
                CustomCommand(118, "X");
                return;
            }
            if (tip.EndsWith("X"))
            {
                CustomCommand(124, "X");
                return;
            }
            FileRaport();
        }

        /// <summary>
        /// For "PD", dates come in as dd/MM/yy and are sent as ddMMyy. For "PZ", Z numbers are
        /// padded to 4 characters. detaliat chooses between the two command codes of each pair.
        /// </summary>
        public void ExecRapAdv(string r, string s, string e, bool detaliat)
        {
            if (r.Equals("PD"))
            {
                if (detaliat)
                {
                    CustomCommand(122, FormatData(s, "dd/MM/yy", "ddMMyy") + ";" + FormatData(e, "dd/MM/yy", "ddMMyy"));
                }
                else
                {
                    CustomCommand(123, FormatData(s, "dd/MM/yy", "ddMMyy") + ";" + FormatData(e, "dd/MM/yy", "ddMMyy"));
                }
                return;
            }
            // Any code other than "PD" or "PZ" sends nothing.
            if (r.Equals("PZ"))
            {
                if (detaliat)
                {
                    // PadRight adds trailing spaces, e.g. "12" becomes "12  "; longer values are
                    // sent whole.
                    CustomCommand(120, s.PadRight(4) + ";" + e.PadRight(4));
                }
                else
                {
                    CustomCommand(121, s.PadRight(4) + ";" + e.PadRight(4));
                }
            }
        }

        /// <summary>
        /// Pads the text with spaces to 64 characters; longer text is not shortened.
        /// </summary>
        public void CustomTextBonFiscal(string InputString)
        {
            CustomCommand(55, InputString.PadRight(64));
        }

        /// <summary>
        /// Calls ReadStatus first so a receipt left open is closed before a new one starts. A CIF
        /// of 3 to 17 characters uses the longer form of command 48; null, shorter or longer values
        /// use the short form. On success the receipt gets the current NRZ, a zero receipt number
        /// and optional header lines.
        /// </summary>
        public Bon DeschideBon(Bon B)
        {
            ReadStatus();
            if(B.CifClient != null && B.CifClient.Length < 18 && B.CifClient.Length >= 3)
            {
                CustomCommand(48, "1;" + OPPASS.PadRight(4) + ";0;0;1;" + B.CifClient + ";;;;;;");
            }
            else
            {
                CustomCommand(48, "1;" + OPPASS.PadRight(4) + ";0;0;0");
            }
            
            if (!ErrConExec)
            {
                B.NrZ = ToInt(NRZ);
                B.NrBon = 0;
                if(B.IdBon > 0)
                {
                    CustomTextBonFiscal("========================================");
                    // The internal id is zero-padded to nine digits, e.g. 123 becomes "000000123".
                    CustomTextBonFiscal("Nr. Bon Intern: " + B.IdBon.ToString().PadLeft(9, '0'));
                    CustomTextBonFiscal("========================================");
                }
                if (B.IdLivrator > 0)
                {
                    CustomTextBonFiscal("Livrat cu : " + B.Livrator);
                    CustomTextBonFiscal("========================================");
                }
            }

            return B;

        }

        /// <summary>
        /// Registers one receipt line as name;VAT letter;price*quantity,amount discount:percent
        /// discount, and marks IsPrint only when the device accepts it.
        /// </summary>
        public ArticoleBon  AdaugaArticol(ArticoleBon A)
        {
            var indTva = "A";
            var discP = "0";
            var discM = "0";
            var indTvaBon = A.TvaArt;
            
            // A device not registered for VAT sends every article at rate 0.
            if (!Istvareg)
            {
                indTvaBon = 0;
            }

            // Takes the first enabled rate exactly equal to the article's rate and otherwise keeps
            // letter A; e.g. rate 9 with A=19 and B=9 gives "B".
            foreach (var t in ListTva)
            {
                if ((t.Val - indTvaBon) == 0 && t.Enabled == true)
                {
                    indTva = t.Indice;
                    break;
                }
            }

            // The name is cut to 30 characters, then an apostrophe, the unit and two spaces are
            // appended and the result is padded to 36. E.g. "Paine" with unit "buc" becomes
            // "Paine'buc  " plus spaces; a result over 36 characters is not cut.
            var denum = A.DenumireArt;
            if (denum.Length > 30)
            {
                denum = denum.Substring(0, 30);
            }
            denum += "'" + A.UmArt + "  ";

            // Absolute values are sent, so the only sign on the price comes from the void path
            // below.
            var pret = FormatDouble(Math.Abs(A.PretArt), 2);
            var cant = FormatDouble(Math.Abs(A.CantArt), 3);

            // Only one discount field is filled: TipDiscArt 0 fills the amount and any other type
            // the percent, and the other stays "0". Normal lines get a "-" sign, voided lines
            // none.
            if (A.DiscArt > 0)
            {
                string vm = "-";
                if (A.VoidArt)
                {
                    vm = "";
                }
                if (A.TipDiscArt == 0)
                {
                    //suma
                    discM = vm + FormatDouble(A.DiscArt, 2);
                }
                else
                {
                    //procent
                    discP = vm + FormatDouble(A.DiscArt, 2);
                }
            }

            // A voided article goes through command 60 with a negated price and its discount.
            if (A.VoidArt)
            {
                CustomCommand(60, denum.PadRight(36) + ";" + indTva + ";-" + pret + "*" + cant + "," + discM + ":" + discP);
            }
            else
            {
                CustomCommand(49, denum.PadRight(36) + ";" + indTva + ";" + pret + "*" + cant + "," + discM + ":" + discP);
            }

            if (!ErrConExec)
            {
                A.IsPrint = true;
            }
            return A;
        }

        /// <summary>
        /// Requests the subtotal with command 51 as "print;disp" plus at most one discount: types 0
        /// and 2 send an amount as ",-d", other types a percent as ":-d", and d of zero or less
        /// sends none. E.g. t 1, d 10, print 1 sends "1;0:-" and 10 to two decimals. On success the
        /// first reply field becomes RestPlata.
        /// </summary>
        public void Subtotal(int t, double d, int print, int disp=0)
        {
            TotalBonVal = 0;
            var discP = "";
            var discM = "";

            if (d > 0)
            {
                //discount
                if (t == 0 || t == 2)
                {
                    //suma
                    discM = ",-" + FormatDouble(d, 2);
                }
                else
                {
                    discP = ":-" + FormatDouble(d, 2);
                }
            }

            CustomCommand(51, print.ToString() + ";" + disp.ToString() + discP + discM);
            if (!ErrConExec)
            {
                if(Size > 0)
                {
                    RestPlata = ToDouble(RS[0]);
                }
            }
        }

        /// <summary>
        /// Acts only while RestPlata is positive, otherwise it does nothing. Type 0 with value 0
        /// closes through command 54. Any other payment goes by command 53 and RestPlata is reduced
        /// locally, e.g. 50 minus 20 leaves 30.
        /// </summary>
        public void AddPlata(int t, double v)
        {
            if (RestPlata > 0)
            {
                if (t == 0 && v == 0)
                {
                    InchideFortatCuNumerar();
                }
                else
                {
                    CustomCommand(53, t.ToString() + ";0;" + FormatDouble(v, 2) + ";1");
                    if (!ErrConExec)
                    {
                        RestPlata = RestPlata - v;
                    }
                }

            }
        }

        /// <summary>
        /// Closes the receipt with command 56; on success it returns NRZ and the last receipt
        /// number from command 113, otherwise an empty array.
        /// </summary>
        public string[] InchideBonFiscal()
        {
            var td = new string[] { };
            CustomCommand(56, "");
            if (!ErrConExec)
            {
                NRBON = GetLastBonNumber();
                td = new string[] { NRZ, NRBON };
                IsCloseItems = false;
            }
            return td;
        }

        /// <summary>
        /// Cancels the open receipt with command 57; on success the receipt number becomes "0".
        /// </summary>
        public void AnuleazaBonFiscal()
        {
            CustomCommand(57, "");
            if (!ErrConExec)
            {
                NRBON = "0";
                IsCloseItems = false;
            }
        }

        /// <summary>
        /// Escalates until one step succeeds: cancel, then a normal close, then the command 54
        /// close.
        /// </summary>
        public void InchideFortat()
        {
            AnuleazaBonFiscal();
            if (ErrConExec)
            {
                InchideBonFiscal();
                if (ErrConExec)
                {
                    InchideFortatCuNumerar();
                }
            }
        }

        /// <summary>
        /// Tries command 54 first. If that succeeds, it reads the last receipt through command 113 to
        /// pick up its number.
        /// </summary>
        private void InchideFortatCuNumerar()
        {
            CustomCommand(54, "");
            if (!ErrConExec)
            {
                CustomCommand(113, "");
                // BONF.MAXBONF is 2, so at least three fields are needed; GetLastBonNumber then
                // sends command 113 again to read the number.
                if (!ErrConExec && Size > (int)BONF.MAXBONF)
                {
                    NRBON = GetLastBonNumber();
                    IsCloseItems = false;
                }
            }
        }

        /// <summary>
        /// Reads the number from command 113; "0" when the printer does not answer it.
        /// </summary>
        private string GetLastBonNumber()
        {
            CustomCommand(113, "");
            // BONF.NRBON is 0, so any non-empty reply gives its first field, and an empty reply
            // also yields "0".
            if (!ErrConExec && Size > (int)BONF.NRBON)
            {
                return RS[(int)BONF.NRBON];
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Opens a non-fiscal receipt with command 38; ante sends "1" and a tab as data, otherwise
        /// no data is sent.
        /// </summary>
        public void DechideBonNefiscal(bool ante)
        {
            string s = "";
            if (ante)
            {
                s = "1\t";
            }
            CustomCommand(38, s);
        }

        /// <summary>
        /// Sends one non-fiscal line with command 42 as tab-separated fields with a trailing tab. A
        /// style flag other than "0" or "1", or an align other than "0", "1" or "2", is replaced by
        /// "0", null included. A tab inside the text would shift the following fields.
        /// </summary>
        public void TextNefiscal(string text, string bold, string italic, string dh, string under, string align, string cond)
        {
            string[] t = new string[] { "0", "1" };
            string[] h = new string[] { "0", "1", "2" };
            if (!t.Contains(bold))
            {
                bold = "0";
            }
            if (!t.Contains(italic))
            {
                italic = "0";
            }
            if (!t.Contains(dh))
            {
                dh = "0";
            }
            if (!t.Contains(under))
            {
                under = "0";
            }
            if (!h.Contains(align))
            {
                align = "0";
            }
            if (!t.Contains(cond))
            {
                cond = "0";
            }

            CustomCommand(42, text + "\t" + bold + "\t" + italic + "\t" + dh + "\t" + under + "\t" + align + "\t" + cond + "\t");
        }

        /// <summary>
        /// Closes the non-fiscal receipt with command 39, with the same optional "1" and tab as the
        /// opening.
        /// </summary>
        public void InchideBonNefiscal(bool ante)
        {
            string s = "";
            if (ante)
            {
                s = "1\t";
            }
            CustomCommand(39, s);
        }

        /// <summary>
        /// Sends command 32 and reads the fiscal-receipt bit from the status block it stores.
        /// </summary>
        public bool IsBonDeschis()
        {
            CustomCommand(32, "");
            return GetStatusBitBol((int)TM30TA.RECEIPT_OPENED, (int)TM30TF.FISCAL);
        }

        /// <summary>
        /// Sends command 42 with no data; TextNefiscal uses the same command code for its lines.
        /// </summary>
        public void DeschideSertar()
        {
            CustomCommand(42, "");
        }

        /// <summary>
        /// Type 1 negates the amount with a leading "-"; e.g. tip 1 and "100.00" send "1;0
        /// ;0;-100.00@" with command 59.
        /// </summary>
        public void SumeSertar(int tip, String suma)
        {
            if (tip == 1)
            {
                suma = "-" + suma;
            }
            CustomCommand(59, "1;" + OPPASS.PadRight(4) + ";0;" + suma + "@");
        }

        public void CopieBon(String nrbon)
        {
        }

        public void PrintBarcode(int tip, string cod, int size)
        {
        }

        #region Structuri

        /// <summary>
        /// Field indices in the reply to command 113: number at 0 and value at 1, with MAXBONF (2)
        /// used as the length check.
        /// </summary>
        private enum BONF
        {
            NRBON, VAL, MAXBONF
        }

        /// <summary>
        /// Indices of the nine payment-type names from command 100; MAXTPLT (9) is their count.
        /// </summary>
        private enum TPLT
        {
            DEN0,
            DEN1,
            DEN2,
            DEN3,
            DEN4,
            DEN5,
            DEN6,
            DEN7,
            DEN8,
            MAXTPLT
        }

        /// <summary>
        /// Indices of the five VAT rates for letters A to E; MAXTVT (5) is their count.
        /// </summary>
        private enum TVT
        {
            A,
            B,
            C,
            D,
            E,
            MAXTVT
        }

        /// <summary>
        /// The status enums come in pairs: a value from one is passed as the first argument of
        /// GetStatusBitBol and a value from its partner as the second. TM30TA with TM30TF gives the
        /// open-receipt checks in ReadStatus and IsBonDeschis.
        /// </summary>
        private enum TM30TA
        {
            RECEIPT_OPENED = 0x02
        }

        private enum TM30TF
        {
            FISCAL = 0x01,
            NON_FISCAL = 0x00
        }
        private enum TMSTA
        {
            RECEIPT_PAPER_END = 0x01
        }

        /// <summary>
        /// Paired with TMSTA for the paper-end, Z-time and workspace checks.
        /// </summary>
        private enum TMSF
        {
            HP_READ_STATUS = 0x00,
            ZTIME_REQUIRED = 0x02,
            WORKSPACE_FAILURE = 0x01
        }

        private enum TMST_HP
        {
            HP_STATUS = 0x06
        }

        private enum TMSF_HP
        {
            PAPER_END = 0x04
        }

        private enum TMST
        {
            FISCAL_MEMORY_READING_MODE_ON = 0x00
        }

        /// <summary>
        /// Paired with TMST, whose only value is 0.
        /// </summary>
        private enum TMSE
        {
            FISCAL_MEMORY_READ = 0x00,
            OVERHEAT = 0x02,
            STA_TIME_REGISTER = 0x03,
            STA_DATE_REGISTER = 0x04,
            RAM_RESET = 0x05,
            CLOCK = 0x06,
        }

        private enum TMSTo
        {
            REMITTO_STATUS = 0x02
        }

        private enum TMSFo
        {
            EJ_OVERFLOW = 0x06,
            EJ_FULL = 0x05
        }

        private enum TMSTr
        {
            REMITTF_STATUS = 0x03
        }

        private enum TMSFr
        {

            FIS_ABSENT = 0x00,
            FIS_BAD = 0x01,
            FIS_OVR = 0x02,
            FIS_FULL = 0x03
        }

        private enum TMSTkm
        {
            REMITTKM_STATUS = 0x04,
        }

        private enum TMSFkm
        {
            KM_REPAIR = 0x06
        }

        /// <summary>
        /// TMST_NAP and TMST_NSD share the value 5, so their checks pass the same first argument.
        /// </summary>
        private enum TMST_NAP
        {
            STATUS_NSD_NAP = 0x05
        }

        private enum TMSF_NAP
        {
            NAP_CERTIFICATE = 0x01
        }

        private enum TMST_NSD
        {
            STATUS_NAP_NSD = 0x05
        }

        private enum TMSF_NSD
        {
            RESULT = 0x04,
            FORMAT = 0x05
        }
        #endregion
    }
}
