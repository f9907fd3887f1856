/*
 * Loads global enemy tuning values from name/value option rows into static properties. Process
 * runs per row, matches the row's name to one property and converts its value to float. Unknown
 * names are ignored. A property keeps its last assigned value, or 0 if no row set it, so a later
 * row with the same name overwrites an earlier one.
 */
using UnityEngine;

public class EnemyOption : BaseOption
{
    public static float damageToMovingRatio { get; private set; }
    public static float damageToMovingRatioRobot { get; private set; }
    public static float shootOnMoveAccuracyPenalty { get; private set; }
    public static float shootOnMoveAccuracyPenaltyRobot { get; private set; }
    public static float damageOnMoveTime { get; private set; }
    public static float damageOnMoveTimeRobot { get; private set; }
    public static float droneToBossDamageRatio { get; private set; }

    public override void Process()
    {
        // Names are matched exactly and case-sensitively.
        switch (name)
        {
            case "damageToMovingRatio":
                damageToMovingRatio = Util.ConvertGeneric<float>(value);
                break;

            case "damageToMovingRatioRobot":
                damageToMovingRatioRobot = Util.ConvertGeneric<float>(value);
                break;

            case "shootOnMoveAccuracyPenalty":
                shootOnMoveAccuracyPenalty = Util.ConvertGeneric<float>(value);
                break;

            case "shootOnMoveAccuracyPenaltyRobot":
                shootOnMoveAccuracyPenaltyRobot = Util.ConvertGeneric<float>(value);
                break;

            case "damageOnMoveTime":
                damageOnMoveTime = Util.ConvertGeneric<float>(value);
                break;

            case "damageOnMoveTimeRobot":
                damageOnMoveTimeRobot = Util.ConvertGeneric<float>(value);
                break;

            case "droneToBossDamageRatio":
                droneToBossDamageRatio = Util.ConvertGeneric<float>(value);
                break;
        }
    }
}
