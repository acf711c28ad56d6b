/*
 * Describes a download mirror and reads a list of mirrors from a plain-text page, one per line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace RenroLor.minecraft.version
{
    public class Mirror
    {
        public string Name { get; set; }
        public string ImageURL { get; set; }
        public string ClickURL { get; set; }
        public string URL { get; set; }

        public Mirror(string name, string imageURL, string clickURL, string url)
        {
            Name = name;
            ImageURL = imageURL;
            ClickURL = clickURL;
            URL = url;
        }

        internal static List<Mirror> GetFromSite(string url)
        {
            List<Mirror> mirrors = new List<Mirror>();
            using (WebClient client = new WebClient())
            {
                // Setting Proxy to null makes the request skip any system proxy.
                client.Proxy = null;
                client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                using (Stream response = client.OpenRead(url))
                {
                    using (var sr = new StreamReader(response))
                    {
                        while (!sr.EndOfStream)
                        {
                            // Each line needs at least four '!'-separated fields: name, image URL,
                            // click URL and base URL. Extra fields are ignored, and a shorter line
                            // throws, which ends the whole read.
                            String[] s = sr.ReadLine().Split('!');
                            Mirror m = new Mirror(s[0], s[1], s[2], s[3]);
                            mirrors.Add(m);
                        }
                    }
                }
            }

            return mirrors;
        }
    }
}
