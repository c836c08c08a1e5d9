/*
 * Declares two option enums whose members carry LocalizableDescription attributes keyed to
 * resource names, so display text is looked up in CurveData resources rather than taken from the
 * member names. TRotation also carries plain Description attributes holding each angle in degrees.
 */
namespace Curve
{
    /// <summary>
    /// Members have the implicit values 0 to 3 in declared order, so reordering them changes each
    /// member's integer value.
    /// </summary>
    public enum TOrientation
    {
        [CurveData.Localization.LocalizableDescription("Below", typeof(CurveData.Properties.Resources))]
        Below,
        [CurveData.Localization.LocalizableDescription("Above", typeof(CurveData.Properties.Resources))]
        Above,
        [CurveData.Localization.LocalizableDescription("Right", typeof(CurveData.Properties.Resources))]
        Right,
        [CurveData.Localization.LocalizableDescription("Left", typeof(CurveData.Properties.Resources))]
        Left
    }

    /// <summary>
    /// Members run from -90° to 90° in 45° steps, so the underlying value v maps to the angle (v -
    /// 2) * 45; for example, TiltRight45 = 3 gives (3 - 2) * 45 = 45°.
    /// </summary>
    public enum TRotation
    {
        [System.ComponentModel.Description("-90°")]
        [CurveData.Localization.LocalizableDescription("TiltLeft90", typeof(CurveData.Properties.Resources))]
        TiltLeft90,
        [System.ComponentModel.Description("-45°")]
        [CurveData.Localization.LocalizableDescription("TiltLeft45", typeof(CurveData.Properties.Resources))]
        TiltLeft45,
        [System.ComponentModel.Description("0°")]
        [CurveData.Localization.LocalizableDescription("Normal", typeof(CurveData.Properties.Resources))]
        Normal,
        [System.ComponentModel.Description("45°")]
        [CurveData.Localization.LocalizableDescription("TiltRight45", typeof(CurveData.Properties.Resources))]
        TiltRight45,
        [System.ComponentModel.Description("90°")]
        [CurveData.Localization.LocalizableDescription("TiltRight90", typeof(CurveData.Properties.Resources))]
        TiltRight90
    }
}
