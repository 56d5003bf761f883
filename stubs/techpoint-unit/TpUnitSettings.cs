// Lab stand-in for a TechPoint unit: its settings, from unit.conf and the command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace BelsaNex.Stubs.TechPointUnit
{
    /// <summary>
    /// Identity, network settings and behaviour of the stand-in. Read from "key = value" lines
    /// (unit.conf) and then from --key value / --key=value arguments, the later winning.
    /// </summary>
    public class TpUnitSettings
    {
        public const string DEFAULT_CONF_FILE = "unit.conf";

        #region Settings
        public string Name = "TP-Lab-1";
        public string Product = "TechPoint 300";
        public string Vendor = "MitaRel";
        public string Version = "3.2.1";
        public string Address = "10.77.0.2";
        public string Netmask = "255.255.255.0";
        public string Gateway = "10.77.0.254";
        public string Mac = "00:40:9D:77:00:02";
        public bool IsDhcp = false;
        public string Password = "tp-admin";
        public double RestartSilenceSeconds = 5;
        public int Port = 7020;
        #endregion Settings

        #region Loading
        /// <summary>
        /// Builds the settings from the arguments: --conf (or --config) PATH names the file
        /// (default unit.conf beside the program, skipped when absent); every other --key
        /// overrides that file.
        /// </summary>
        public static TpUnitSettings FromArgs(string[] args)
        {
            var overrides = new List<KeyValuePair<string, string>>();
            string confPath = null;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (!arg.StartsWith("--"))
                    throw new ArgumentException("Unexpected argument: " + arg);

                string key = arg.Substring(2), value;
                int eq = key.IndexOf('=');
                if (eq >= 0)
                {
                    value = key.Substring(eq + 1);
                    key = key.Substring(0, eq);
                }
                else if (i + 1 < args.Length)
                {
                    value = args[++i];
                }
                else
                {
                    throw new ArgumentException("Missing value for --" + key);
                }

                if (key == "conf" || key == "config")
                    confPath = value;
                else
                    overrides.Add(new KeyValuePair<string, string>(key, value));
            }

            var settings = new TpUnitSettings();
            string defaultConf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_CONF_FILE);
            if (confPath != null)
                settings.LoadFile(confPath);
            else if (File.Exists(defaultConf))
                settings.LoadFile(defaultConf);

            foreach (var pair in overrides)
                settings.Set(pair.Key, pair.Value);

            settings.Validate();
            return settings;
        }

        public void LoadFile(string path)
        {
            int lineNo = 0;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                lineNo++;
                string line = rawLine;
                int hash = line.IndexOf('#');
                if (hash >= 0)
                    line = line.Substring(0, hash);
                if (line.Trim().Length == 0)
                    continue;

                int eq = line.IndexOf('=');
                if (eq < 0)
                    throw new FormatException(string.Format("{0}:{1}: expected key = value", path, lineNo));
                Set(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
        }

        public void Set(string key, string value)
        {
            switch (key.ToLowerInvariant())
            {
                case "name": Name = value; break;
                case "product": Product = value; break;
                case "vendor": Vendor = value; break;
                case "version": Version = value; break;
                case "address": Address = value; break;
                case "netmask": Netmask = value; break;
                case "gateway": Gateway = value; break;
                case "mac": Mac = value; break;
                case "dhcp": IsDhcp = ParseBool(value); break;
                case "password": Password = value; break;
                case "restart-silence": RestartSilenceSeconds = double.Parse(value, CultureInfo.InvariantCulture); break;
                case "port": Port = int.Parse(value, CultureInfo.InvariantCulture); break;
                default: throw new ArgumentException("Unknown setting: " + key);
            }
        }

        private void Validate()
        {
            ParseIPv4(Address);
            ParseIPv4(Netmask);
            if (Gateway.Length != 0)
                ParseIPv4(Gateway);
            if (Port <= 0 || Port > 65535)
                throw new ArgumentException("port must be 1-65535");
            if (RestartSilenceSeconds < 0)
                throw new ArgumentException("restart-silence must not be negative");
        }
        #endregion Loading

        #region Helpers
        private static bool ParseBool(string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "true": case "yes": case "1": case "on": return true;
                case "false": case "no": case "0": case "off": return false;
                default: throw new FormatException("Not a boolean: " + value);
            }
        }

        /// <summary>
        /// Parses a dotted IPv4 address, throwing a FormatException naming the value otherwise.
        /// </summary>
        public static IPAddress ParseIPv4(string value)
        {
            IPAddress address;
            if (value == null || value.Split('.').Length != 4 || !IPAddress.TryParse(value, out address)
                || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                throw new FormatException(string.Format("Not an IPv4 address: '{0}'", value));
            return address;
        }
        #endregion Helpers
    }
}
