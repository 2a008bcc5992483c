/*
 * Sends form-encoded POST requests, either to a server whose address is built from stored
 * preferences or to one of three fixed endpoints chosen by a key, and hands back the raw response
 * text or a result derived from it. Two pieces of instance state link the methods: http holds the
 * target URL and post holds the form fields, and SendData reads both. Most request methods first
 * reset post and pick the target through SetCalrorexLink or CheckBase, then add their own fields
 * and call SendData. Network and parsing failures are absorbed and surface as null or false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xamarin.Essentials;

namespace zalteno.Services
{
    public class Connect
    {
        /// <summary>
        /// Target URL for the next SendData call; it is set by SetCalrorexLink or CheckBase, and
        /// until one of them runs it stays null.
        /// </summary>
        private string http;
        /// <summary>
        /// Fixed at construction, so preference changes made later reach SetCalrorexLink's default
        /// case only through a new instance.
        /// </summary>
        private string BASE;
        private string identif;
        private string idapp;
        private string appVer;
        /// <summary>
        /// Set by callers and read by ParseJson to decide whether an error reply also shows a
        /// dialog.
        /// </summary>
        private bool alert;
        /// <summary>
        /// Set to true when the last SendData threw and cleared at the start of each send.
        /// </summary>
        private bool errlink;

        private Dictionary<string, string> post = new Dictionary<string, string>();

        public Connect(string idap, string verap)
        {
            this.idapp = idap;
            this.appVer = verap;
            this.identif = Preferences.Get("SystemId", string.Empty);
            this.BASE = Preferences.Get("ProtocolConnect", "http://") + Preferences.Get("UrlConnect", string.Empty);
            int port = Preferences.Get("PortConect", 80);
            if (port != 80)
            {
                this.BASE = BASE + ":" + port.ToString();
            }
            this.BASE += "/api/pos/index.php";
        }

        /// <summary>
        /// Replaces post with a fresh dictionary holding only the three identity fields, which
        /// keeps fields from an earlier request out of this one. Any key other than the three
        /// listed falls back to BASE.
        /// </summary>
        private void SetCalrorexLink(string link)
        {
            post = new Dictionary<string, string>
            {
                { "identif", identif },
                { "idapp", idapp },
                { "appVer", appVer },
            };

            if (link.Equals("licenta"))
            {
                http = "https://api.vendor.example/licente/index.php";
            }
            else if (link.Equals("email"))
            {
                http = "https://api.vendor.example/mailto/index.php";
            }
            else if (link.Equals("cif"))
            {
                http = "https://api.vendor.example/services/index.php?api=YOUR_API_KEY";
            }
            else
            {
                http = this.BASE;
            }
        }

        /// <summary>
        /// Encodes the text as ISO-8859-8 bytes and decodes those bytes as UTF-8. The result
        /// differs from the input when the bytes form multi-byte UTF-8 sequences.
        /// </summary>
        private string FilterJson(string json)
        {
            byte[] bytes = Encoding.GetEncoding("ISO-8859-8").GetBytes(json);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Tries four reply shapes in turn. The first one that parses without an error flag returns
        /// its data. An exception at any step, including ToString on null data, moves on to the
        /// next shape. An error reply with alert set shows a dialog that is not awaited, then falls
        /// through. Without alert, only the first shape returns the error text. The third shape
        /// returns on any successful parse. If nothing returns, the result is null.
        /// </summary>
        private string ParseJson(string data)
        {
            try
            {
                var sim = JsonConvert.DeserializeObject<Models.RaspunsSimplu>(data);
                if (!sim.eroare) return sim.data.ToString();
                else
                {
                    if (alert) Xamarin.Forms.Application.Current.MainPage.DisplayAlert("INFO", sim.data.ToString(), "OK");
                    else return sim.data.ToString();
                }
            }
            catch (Exception e) { }

            try
            {
                var sim = JsonConvert.DeserializeObject<Models.RaspunsCif>(data);
                if (!sim.eroare)
                {
                    string _data = JsonConvert.SerializeObject(sim.data);
                    return _data;
                }
                else {
                    if (alert) Xamarin.Forms.Application.Current.MainPage.DisplayAlert("INFO", sim.data.ToString(), "OK");
                }
            }
            catch (Exception e) { }

            try
            {
                var lic = JsonConvert.DeserializeObject<Models.LicentaRaspuns>(data);
                string _data = JsonConvert.SerializeObject(lic);
                return _data;
            }
            catch (Exception e) { }

            try
            {
                var sim = JsonConvert.DeserializeObject<Models.RaspunsClient>(data);
                if (!sim.eroare)
                {
                    string _data = JsonConvert.SerializeObject(sim.data);
                    return _data;
                }
                else
                {
                    if (alert) Xamarin.Forms.Application.Current.MainPage.DisplayAlert("INFO", sim.data.ToString(), "OK");
                }
            }
            catch (Exception e) { }

            return null;
        }

        public bool IsNet()
        {
            if(Connectivity.NetworkAccess== NetworkAccess.Internet)
                return true;
            return false;
        }

        /// <summary>
        /// Returns null on any exception, such as a failed connection or an HTTP error status.
        /// </summary>
        private string SendData()
        {
            try
            {
                errlink = false;
                string data = String.Join("&", post.Select(kvp => Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(kvp.Value ?? string.Empty)));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(http);
                request.Method = "POST";
                // Character count equals byte count here, because EscapeDataString yields only
                // ASCII characters.
                request.ContentLength = data.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter stOut = new StreamWriter(request.GetRequestStream()))
                {
                    stOut.Write(data);
                    stOut.Flush();
                    stOut.Close();
                }
                using (StreamReader stIn = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    return stIn.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                errlink = true;
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the device has internet, the reply arrives and parses, and its
        /// eroare flag is false.
        /// </summary>
        public bool CheckClient(string cmd, string da, bool al=false)
        {
           
            if (!this.IsNet())
            {
                return false;
            }
            // "cmd" and "data" are set over those of an earlier call. This method does not reset
            // post or choose a target URL: it goes where the last CheckBase went.
            post["cmd"] = cmd;
            post["data"] = da;
            this.alert = al;
            string response = this.SendData();
            if (response != null)
            {
                try
                {
                    Models.RaspunsClient data = JsonConvert.DeserializeObject<Models.RaspunsClient>(response);
                    return !data.eroare;
                   
                }
                catch (Exception e) { }
            }
            return false;
        }

        /// <summary>
        /// Returns the result of ChSerial on the licenseKey from the reply. A missing connection, a
        /// null reply or a parse exception gives false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetLicenta(string cif, string tel, string ema)
        {
            if (!this.IsNet())
            {
               return false;
            }

            this.SetCalrorexLink("licenta");
            post.Add("cmd", "GetLicentaNew");
            post.Add("cif", cif);
            post.Add("telefon", tel);
            post.Add("email", ema);
            alert = true;

                string response = this.SendData();
                if (response != null)
                {

                    try
                    {
                        Models.LicentaRaspuns lic = JsonConvert.DeserializeObject<Models.LicentaRaspuns>(response);
                        return await App.HELP.ChSerial(lic.licenseKey, null);

                    }

                    catch (Exception e) { }
                }
            
            
                return await System.Threading.Tasks.Task.FromResult(false);
           
          
        }

        /// <summary>
        /// Unlike GetLicenta, this does not check connectivity first and returns the raw reply, or
        /// null on failure. The send runs synchronously before the completed task is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetLicentaOnline(string cif, string tel, string ema)
        {
            
                this.SetCalrorexLink("licenta");
                post.Add("cmd", "GetLicentaNew");
                post.Add("cif", cif);
                post.Add("telefon", tel);
                post.Add("email", ema);
                return await System.Threading.Tasks.Task.FromResult(this.SendData());
            
        }

        /// <summary>
        /// Sends getSocietate with the given cif to the "cif" endpoint and returns the raw reply,
        /// or null on failure.
        /// </summary>
        public string GetCifInfo(string cif)
        {
            this.SetCalrorexLink("cif");
            post.Add("cmd", "getSocietate");
            post.Add("cif", cif);
            return this.SendData();
        }

        /// <summary>
        /// Reads the preferences again on each call, so a changed address takes effect without a
        /// new instance. The URL is built the same way as BASE, and the three identity fields are
        /// reset before the send.
        /// </summary>
        public string CheckBase()
        {
            http = Preferences.Get("ProtocolConnect", "http://")
                     + Preferences.Get("UrlConnect", string.Empty);
             int port = Preferences.Get("PortConect", 80);
                    if (port != 80)
                    {
                        http = http + ":" + port.ToString();
                    }
                    http += "/api/pos/index.php";


            post = new Dictionary<string, string>
               {
                   { "identif", identif },
                   { "idapp", idapp },
                   { "appVer", appVer },
               };
            return this.SendData();
        }
    }
}
