/*
 * Reads an INI-style file of exported profiles into a lookup keyed by section and key. The
 * constructor does all parsing: section headers set the current section, key lines become entries,
 * and each section that has at least one key line is listed in profiles with the value false.
 * GetSetting and EnumSection only query the table built there. A missing file leaves both
 * collections empty. Any read error stops parsing, and entries read so far are kept.
 */
using ServiceClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using WAFramework;
using Microsoft.Win32;
using NovaPDFUtils.NovaUtil;

namespace ProfileManager
{
    public class IniParser
    {
        public string iniFilePath;
        /// <summary>
        /// Used as the Hashtable key. As a struct it compares by Section and Key values, so a
        /// freshly built pair finds an existing entry.
        /// </summary>
        public struct SectionPair
        {
            public String Section;
            public String Key;
        }
        /// <summary>
        /// Maps SectionPair to the string value, which is null for a key line without '='.
        /// </summary>
        public Hashtable keyPairs = new Hashtable();
        public Dictionary<string, bool> profiles;


        public IniParser(String iniPath)
        {
            TextReader iniFile = null;
            String strLine = null;
            String currentRoot = null;
            String[] keyPair = null;
            profiles = new Dictionary<string, bool>();

            iniFilePath = iniPath;

            if (File.Exists(iniPath))
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.INFO.ToString(), $"IniParser: existing file - {iniPath}");
                try
                {
                    iniFile = new StreamReader(iniPath);

                    strLine = iniFile.ReadLine();

                    while (strLine != null)
                    {
                        strLine = strLine.Trim();

                        if (strLine != "")
                        {
                            // A header such as "[ A ]" becomes section "A" once trimmed below.
                            if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                                currentRoot = strLine.Substring(1, strLine.Length - 2);
                            else
                            {
                                // Splits at the first '=' only, so "A=b=c" gives key "A" and value
                                // "b=c".
                                keyPair = strLine.Split(new char[] { '=' }, 2);

                                SectionPair sectionPair;
                                String value = null;

                                if (currentRoot == null)
                                {
                                    // Key lines before any header are filed under section "ROOT".
                                    currentRoot = "ROOT";
                                }

                                sectionPair.Section = currentRoot.Trim();

                                if (!profiles.Keys.Contains(currentRoot.Trim()))
                                {
                                    profiles.Add(currentRoot.Trim(), false);
                                }

                                sectionPair.Key = keyPair[0].Trim();

                                if (keyPair.Length > 1)
                                {
                                    // A value containing the marker starts a block. The following
                                    // lines are read untrimmed, up to the next line with the
                                    // marker, which is discarded. Non-empty lines are joined with
                                    // no separator, and an empty line adds "\r\n". For example,
                                    // "one", "", "two" gives "one\r\ntwo". If the file ends first,
                                    // ReadLine returns null, Contains throws, and the catch ends
                                    // parsing.
                                    if (keyPair[1].Contains("SI-END-OF-MULTILINE-TEXT"))
                                    {
                                        value = string.Empty;
                                        strLine = iniFile.ReadLine();
                                        while (!strLine.Contains("SI-END-OF-MULTILINE-TEXT"))
                                        {
                                            if(strLine == string.Empty)
                                            {
                                                value += "\r\n";
                                            }
                                            value += strLine;
                                            strLine = iniFile.ReadLine();
                                        }
                                    }
                                    else
                                    {
                                        value = keyPair[1].Trim();
                                    }
                                }

                                // A repeated key in the same section makes Hashtable.Add throw,
                                // which stops parsing at that line.
                                keyPairs.Add(sectionPair, value);
                            }
                        }

                        strLine = iniFile.ReadLine();
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.ERROR.ToString(), $"IniParser: Error reading file with the profiles to be imported - {ex.Message}");
                }
                finally
                {
                    if (iniFile != null)
                        iniFile.Close();
                }
            }
        }

        /// <summary>
        /// Only the profile's Key, the section name, is used. An unknown section or key returns
        /// null.
        /// </summary>
        public String GetSetting(KeyValuePair<string, bool> profile, String settingName)
        {
            SectionPair sectionPair;
            sectionPair.Section = profile.Key;
            sectionPair.Key = settingName;

            return (String)keyPairs[sectionPair];
        }

        /// <summary>
        /// The match is exact and case-sensitive against the trimmed section names. Keys come back
        /// in Hashtable order, not file order, and the array is empty when nothing matches.
        /// </summary>
        public String[] EnumSection(String sectionName)
        {
            ArrayList tmpArray = new ArrayList();

            foreach (SectionPair pair in keyPairs.Keys)
            {
                if (pair.Section == sectionName)
                    tmpArray.Add(pair.Key);
            }

            return (String[])tmpArray.ToArray(typeof(string));
        }
    }

}
