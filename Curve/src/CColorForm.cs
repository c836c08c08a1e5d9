/*
 * Wraps a System.Drawing color in the shared color type through its HTML string form.
 */
using CurveData.Helper;

namespace Curve
{
    public class CColorForm : CColor
    {
        public CColorForm(System.Drawing.Color c) : base(System.Drawing.ColorTranslator.ToHtml(c)) { }
    }
}
