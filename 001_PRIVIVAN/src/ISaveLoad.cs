/*
 * Save and load entry points; both take no arguments and return nothing.
 */
using PRIVIVAN;
using System.Xml.Serialization;
using UnityEngine;
using System.Xml.Schema;
using PRIVIVAN.Model;

public interface ISaveLoad
{
    void doSave();
    void doLoad();
}
