/* imports *************************************************************** */
using System;
using System.Collections.Generic;
using Curve;

namespace CurveData.Interface
{
    /** curve specific interface */
    public interface ICurve
    {
        int SplitterPosition { get; set; }
        string Name { get; }
        bool RealTimeEnabled { get; set; }
        IEnumerable<IPane> Panes { get; }
        CCAxis AxisX { get; }
        /// <summary>
        /// This collection is separate from Data.AxisY, and CurveContextData's grid handling
        /// iterates Data.AxisY, not this one.
        /// </summary>
        CCAxis.Collection AxisY { get; }
        bool AddY(CCValues values);
        bool IsCreated { get; }
        CCurveData Data { get; }
        bool AllowZoom { get; set; }
        bool AllowPrint { get; set; }
        CCValues.Collection Values { get; }
        CCValues Positions { get; }

        /// <summary>
        /// CurveContextData passes Invalid.Curve after changing grid flags; because Invalid is a
        /// flag set, several parts can be combined in one call.
        /// </summary>
        void InvalidateCurveRegion(Invalid value);
        void Reset();
        void UpdateRulers();

        int LegendItemsWidth { get; set; }
        bool ShowLegend { get; set; }
        int LegendMargin { get; set; }
        /// <summary>
        /// CurveContextData.DoExportData routes its ExportData handlers through this method instead
        /// of invoking them directly.
        /// </summary>
        void BeginInvoke(Action action);

        void WriteAdditionalData(Curve.Helper.CCurvePropertyCache cache);
        void ReadAdditionalData(Curve.Helper.CCurvePropertyCache cache);
    }

    public interface IPane
    {
        ICurve Curve { get; }
        int yOff { get; }
        int xOff { get; }
        int Height { get; }
        int Width { get; }
        void SetOffsets(CCAxis xAxis, CCAxis yAxis, int nCurves);
        bool Visible { get; }
        void CurvePainted();
        bool ImageStillOk { get; }
        bool IsUsed { get; set; }
    }
}
