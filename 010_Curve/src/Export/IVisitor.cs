/* imports *************************************************************** */
using System.Windows.Forms;

using Curve.Rtf;
using Curve.Helper;
using CCVector = Curve.Helper.TVector<double>;
using CSize = Curve.Helper.Size;

namespace Curve.Export
{
    using CurveData.Interface;

    /// <summary>
    /// Export entry point that receives the whole curve at once.
    /// </summary>
    public interface IVisitor
    {
        /// <summary>visit curve</summary>
        void Visit(ICurve curve);
    }
}
