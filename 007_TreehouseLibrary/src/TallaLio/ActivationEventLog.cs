/*
 * Pulls two kinds of results out of an event log: the message of the last "error" event, and
 * features parsed from "info" events whose source is "showlic". Events must be set before either
 * method runs, because both loop over it. Each Feature is built once from the first three
 * comma-separated fields of a message and is then read-only.
 */
using TallaLio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TallaLio
{
    public class EventLog
    {
        public Event[] Events { get; set; }

        public string GetLastErrorMessage()
        {
            // Stays empty when no error event exists; each later match overwrites it, so the last
            // error wins.
            string result = string.Empty;

            foreach (Event evt in Events)
            {
                // Type and source checks ignore case.
                if (string.Compare(evt.Type, "error", true) == 0)
                {
                    result = evt.Message;
                }
            }

            return result;
        }

        public Feature[] GetActivatedFeatures()
        {
            List<Feature> features = new List<Feature>();

            foreach (Event evt in Events)
            {
                if (string.Compare(evt.Type, "info", true) == 0 &&
                    string.Compare(evt.Source, "showlic", true) == 0)
                {
                    var splitString = evt.Message.Split(new char[] {','});

                    // "f1,e1,m1,extra" yields Feature("f1","e1","m1"); messages with fewer than
                    // three fields are skipped.
                    if (splitString.Length >= 3)
                        features.Add(new Feature(splitString[0], splitString[1], splitString[2]));
                }
            }

            return features.ToArray();
        }
    }

    public class Feature
    {
        public string Name { get; private set; }
        public string Expiration { get; private set; }
        public string MainteanceEndDate { get; private set; }

        public Feature(string name, string expiration, string maintenanceenddate)
        {
            Name = name;
            Expiration = expiration;
            MainteanceEndDate = maintenanceenddate;
        }
    }
}
