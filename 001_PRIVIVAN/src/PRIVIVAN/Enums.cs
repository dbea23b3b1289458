namespace PRIVIVAN {
    /// <summary>
    /// gptable Types
    /// </summary>
    public enum TriggerType
    {
        /// <summary>
        /// Values are implicit from 0 in declaration order; appending keeps stored numbers valid,
        /// inserting or reordering shifts them.
        /// </summary>
        tempel          // temple
        , taverne       // tavern
        , heiler        // healer
        , handel_gemischt   // mixed stuff
        , handel_waffen     // weapons
        , handel_kraeuter   // rations
        , wildnislager      // wilderness camp
        , herberge     // inn
        , schmied             // smith
        , marktplatz_gemischt
        , haus
        , wegweiser   // signpost
        , quest
        , leereshaus  // empty house
        , taverneundherberge
        , lager             // storage
        , marktplatz_waffen
        , marktplatz_kraeuter // herbalist
        , hafen            // harbour
        , hausberg
        , wachtreffen       // guard meeting
        , wache             // town watch
    };


    public enum GodChoice
    {
        /// <summary>
        /// Numbering starts at 22, so Rondra is 23 and Ifirn is 35; a stored number maps to the
        /// wrong god if entries move.
        /// </summary>
        Praios = 22
        ,Rondra
        ,Efferd
        ,Travia
        ,Boron
        ,Hesinde
        ,Firun
        ,Tsa
        ,Phex
        ,Peraine
        ,Ingerimm
        ,Rahja
        ,Swafnir
        ,Ifirn
    };

    public enum LandRouteType
    {
          /// <summary>
          /// any and none sit last as wildcard and absence markers, after the concrete terrains.
          /// </summary>
          freshwater
        , seawater
        , forest
        , mountain
        , swamp
        , road
        , desert
        , any
        , none
    }

    public enum RouteType
    {
        /// <summary>
        /// Order matters if the number is stored: land 0, sea 1, highsea 2.
        /// </summary>
        land
        , sea   // ship can travel within 10km-reach of coast
        , highsea // ship users that, others take a land route 10% longer

    }

    /// <summary>
    /// currently: skill, weaponskill, spell and attribute
    /// </summary>
    public enum ModifierType
    {
        skill, weaponskill, spell, attribute
    }

    public enum EVOState: int
    {
        /// <summary>
        /// Explicit int base with implicit values: yes 0, no 1, check 2, unknown 3.
        /// </summary>
        yes
        , no
        ,check
        ,unknown
    }

    /// <summary>
    /// damagetypes in 2P20 (u.a.)
    /// </summary>
    public enum Damagetype
    {
        /// <summary>
        /// Ordinals 0 to 4 in declaration order; append new types at the end.
        /// </summary>
        physical,
        fire,
        mental,
        magical,
        sickness
    }
}
