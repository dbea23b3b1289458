namespace PRIVIVAN.Model {

    public enum BattleResult {
        victory
        , fleeordie
    }

    public enum Gender
    {
        m
        , w
    }

    public enum cAttackType:int
    { 
        /// <summary>
        /// Explicit values keep the numbers stable across reordering; 0 and 1 are the two melee
        /// slots.
        /// </summary>
        melee1=0
        , melee2=1
        , ranged=2
        , throwing=3
    }

    public enum CharClass
    {
        /// <summary>
        /// Classes are numbered 10 to 21 with no gaps; a value outside this range does not name a
        /// class.
        /// </summary>
        gaukler=10
        , jaeger = 11
        , krieger = 12
        , streuner = 13
        , thorwaler = 14
        , zwerg = 15
        , hexer = 16
        , druide = 17
        , magier = 18
        , auelf = 19
        , firnelf = 20
        , waldelf = 21
    }

    public enum BaseType
    { 
        /// <summary>
        /// Starts at 1, so default(BaseType), 0, is not a named member.
        /// </summary>
        waffe = 1
        ,fernwaffe = 2
        ,standard = 3
        ,magie = 4
    };

    /// <summary>
    /// Action form show&act quards
    /// </summary>
    public enum ActionChoice
    {
        weapon
        , magic
    }

    /// <summary>
    /// 8 Directions, used for Battle (that's not pure 16Dir afterall, facing whom)
    /// </summary>
    public enum FaceDir
    {
        /// <summary>
        /// Clockwise from north in 45 degree steps, so adding 4 modulo 8 gives the opposite
        /// direction.
        /// </summary>
        north = 0
       ,northeast
       ,east
       ,southeast
       ,south
       ,southwest
       ,west
       ,northwest
    }
    /// <summary>
    /// Trigger states currently, may be later extended with "cold/dark" and other for fire-sources
    /// </summary>
    public enum TriggerState
    {
        active, inactive
    }
}
