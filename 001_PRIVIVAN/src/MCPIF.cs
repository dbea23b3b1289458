using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

/// <summary>
/// Static bridge between the battle model and the Unity side. The host assigns the delegate fields,
/// and the model reaches logging, time and the party only through this class.
/// </summary>
public static class MCPIF {
	//Parameterless callback, used to check whether the party is dead
    public delegate void justdoit();

	//Callback to load a portrait image of a character
    public delegate void loadtexcb(string filepath, PlayerCharacter target);

	//Callback to write a message onto the log output
    public delegate void logcb(string text);

	//Callback to return the game party
    public delegate Party partycb();

	//Callback to return the in-game time
    public delegate PRIVIVANTime timecb();

	//Callback to return the in-game time as a float value to save in xml
    public delegate float floatcb();

    // declare the callback variables
    public static loadtexcb loadCharpicTextureCB = null;
    public static logcb logErrorCB = null;
    public static logcb logWarningCB = null;
    public static logcb logMessageCB = null;
    public static logcb logDiceCB = null;
    public static justdoit checkPartyDeath = null;
    public static floatcb getCurrentTime = null;
    public static partycb getCurrentParty = null;

    /// <summary>
    /// Each wrapper skips the call while its callback is unassigned, so the model can run with no
    /// host attached and simply stay silent.
    /// </summary>
    public static void loadCharpicTexture(string filepath, PlayerCharacter target) {
        if (loadCharpicTextureCB != null) {
            loadCharpicTextureCB(filepath, target);
        }
    }

    public static void LogError(string text) {
        if (logErrorCB != null) {
            logErrorCB(text);
        }
    }

    public static void LogWarning(string text) {
        if (logWarningCB != null) {
            logWarningCB(text);
        }
    }

    public static void Log(string text) {
        if (logMessageCB != null) {
            logMessageCB(text);
        }
    }

    public static void LogDiceroll(string text) {
        if (logDiceCB != null) {
            logDiceCB(text);
        }
    }

    /// <summary>
    /// Unlike the log wrappers, this property and cp invoke their delegate without a null check.
    /// getCurrentTime and getCurrentParty must be assigned before first use, or a
    /// NullReferenceException follows.
    /// </summary>
    public static float currentTime {
        get {
            return getCurrentTime();
        }
    }

    /// <summary>
    /// Builds a new PRIVIVANTime from the float clock on every read, so repeated reads can differ
    /// as time advances.
    /// </summary>
    public static PRIVIVANTime ctime {
        get {
            return new PRIVIVANTime(currentTime);
        }
    }

    public static Party cp {
        get {
            return getCurrentParty();
        }
    }
}
