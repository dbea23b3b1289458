/*
 * Loads per-town lists of building events from an XML file into a static repository and answers
 * lookups by town id and building id. load must run before getEvents, because the repository is
 * only created there. Each event node becomes a dialog event or a script event, depending on which
 * child it carries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
public class BuildingEvent
{
    public static string filename = "buildingevents.xml";

    public static Dictionary<string,List<BuildingEvent>> repo;

    /// <summary>
    /// An empty name falls back to the default data file. The repository is replaced on every call,
    /// so a failed load leaves it holding only the towns read before the error.
    /// </summary>
    public static void load ( string fn = "" )
    {
        repo = new Dictionary<string, List<BuildingEvent>>(52);
        if (fn == "")
        {
            fn = GlobalSettings.DataFilePath(filename);
        }
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fn);
            XmlNode root = doc.DocumentElement;
            XmlNodeList towns = root.SelectNodes("town");
            foreach ( XmlNode town in towns )
            {
                string intname = XmlTools.tryGetAttribute(town.Attributes["id"],"");
                // Towns without an id are skipped.
                if (intname != "")
                {
                    List<BuildingEvent> events = new List<BuildingEvent>();
                    XmlNodeList eventnodes = town.SelectNodes("event");
                    foreach ( XmlNode eventnode in eventnodes )
                    {
                        events.Add(new BuildingEvent(eventnode));
                    }
                    // A repeated town id makes Add throw. The catch below turns that into a log
                    // line, and no further towns are read.
                    repo.Add(intname,events);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Failed loading file " + fn + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Returns a new list, which is empty when the town is unknown or no event matches the
    /// building.
    /// </summary>
    public static List<BuildingEvent> getEvents( string intname, string buildingid )
    {
        var res = new List<BuildingEvent>();
        if (repo.ContainsKey(intname))
        {
            foreach ( BuildingEvent be in repo[intname] )
            {
                if (be.buildingid == buildingid)
                {
                    res.Add(be);
                }
            }
        }
        return res;
    }

    public string buildingid;
    public string data;

    public Type type;

    public enum Type
    {
        dialog = 0,
        script = 1
    }

    public BuildingEvent(XmlNode x)
    {
        buildingid = XmlTools.tryGetChild(x,"buildingid","",true);
        data = XmlTools.tryGetChild(x,"dialog","---",true);
        // "---" is the fallback for a missing dialog child, so any event without a dialog is
        // treated as a script.
        if(data == "---")
        {
            type = Type.script;
            data = XmlTools.tryGetChild(x,"script","/**/",true);
        }
        else
        {
            type = Type.dialog;
        }
    }
}
}
