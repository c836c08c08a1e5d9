/* imports *************************************************************** */
using System.Windows.Forms;


namespace Curve.Export
{
    using CurveData.Interface;

    /// <summary>
    /// Implementations receive the whole curve through the single Visit call.
    /// </summary>
    public interface IVisitor
    {
        /// <summary>visit curve</summary>
        void Visit(ICurve curve);
    }
}
