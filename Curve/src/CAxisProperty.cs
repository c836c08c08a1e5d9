/*
 * Holds the display settings of one chart axis: unit, grid, label rotation, display-mode flags,
 * manual scale bounds and colour. Changes are reported through PropertyChanged under the changed
 * property's name, and most setters raise it only when the value actually differs. Several members
 * read or adjust against the owning axis and its scale: Mode is normalised for time scales and
 * horizontal axes, and Unit falls back to a time scale's unit. BeginUpdate and EndUpdate must be
 * paired; between them events are held back and only the last changed name is raised at EndUpdate.
 * Clone and UpdateOther copy the settings into another instance through its setters.
 */
using System;
using System.ComponentModel;

namespace Curve
{
    public class CAxisProperty
    {
        #region private
        /// <summary>
        /// Only written through the Mode setter, which normalises the flags for the axis before
        /// storing them.
        /// </summary>
        DisplayMode mode;
        bool bScaleManual;
        /// <summary>
        /// Both bounds stay null until manual scaling is first switched on; ScaleManual then
        /// replaces a null bound with an empty string.
        /// </summary>
        string minValueManual;
        string maxValueManual;


        public String Name;
        CCAxis axis;

        float labelRotationAngle;

        /// <summary>
        /// Read on every access, so Unit and Mode always see the scale currently set on the axis.
        /// </summary>
        private CCScaleBase Scale { get { return axis.Scale; } }

        /// <summary>
        /// Name of the last property changed during a BeginUpdate/EndUpdate batch; each new change
        /// overwrites the previous name.
        /// </summary>
        string changed;
        bool collectChanges = false;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public CAxisProperty(CCAxis a)
        {
            axis = a;
        }

        string unit = string.Empty;
        public string Unit
        {
            get
            {
                // An empty unit on a time-scale axis reports the scale's own unit, so the getter
                // can return a non-empty value while the field stays empty.
                if (String.IsNullOrEmpty(unit) && Scale is CCScaleTime)
                    return ((CCScaleTime)Scale).Unit;

                return unit;
            }
            set
            {
                String old = unit;

                // Null is stored as empty so the getter's fallback and the change test treat both
                // alike; setting null while the unit is already empty raises nothing.
                unit = value == null ? String.Empty : value;

                if (unit != old)
                    OnChanged();
            }
        }

        public bool ShowUnit
        {
            // ShowUnit, ShowBeginAndEnd and SmallScale all write through Mode, so the Mode
            // setter's normalisation also applies to them.
            get { return (Mode & DisplayMode.Unit) != 0; }
            set
            {
                if (value)
                    Mode |= DisplayMode.Unit;
                else
                    Mode &= ~(DisplayMode.Unit);
            }
        }

        public bool ShowBeginAndEnd
        {
            get { return (Mode & DisplayMode.Range) != 0; }
            set
            {
                // On a horizontal axis without a time scale the Mode setter strips Range again, so
                // setting true there leaves ShowBeginAndEnd false and raises nothing.
                if (value)
                    Mode |= DisplayMode.Range;
                else
                    Mode &= ~DisplayMode.Range;
            }
        }


        public float LabelRotationAngle
        {
            get { return labelRotationAngle; }
            internal set
            {
                // Raises both LabelRotationAngle and LabelRotation, because the enum view is
                // derived from the angle.
                if (value != LabelRotationAngle)
                {
                    labelRotationAngle = value;
                    OnChanged();
                    OnChanged("LabelRotation");
                }
            }
        }

        public TRotation LabelRotation
        {
            get
            {                
                float angle = LabelRotationAngle;

                // Only the exact angles -90, -45, 45 and 90 map to a tilt; any other angle, e.g.
                // 30, reads back as Normal.
                if ((-90.0f).Equals(angle))
                    return TRotation.TiltLeft90;

                if ((-45.0f).Equals(angle))
                    return TRotation.TiltLeft45;

                if (90.0f.Equals(angle))
                    return TRotation.TiltRight90;

                if (45.0f.Equals(angle))
                    return TRotation.TiltRight45;

                return TRotation.Normal;
            }
            set
            {
                switch (value)
                {
                    case TRotation.TiltLeft90:
                        LabelRotationAngle = -90.0f;
                        break;

                    case TRotation.TiltRight90:
                        LabelRotationAngle = 90.0f;
                        break;

                    case TRotation.TiltLeft45:
                        LabelRotationAngle = -45.0f;
                        break;

                    case TRotation.TiltRight45:
                        LabelRotationAngle = 45.0f;
                        break;

                    // Normal and any undefined enum value reset the angle to 0 degrees.
                    default:
                        LabelRotationAngle = 0;
                        break;
                }
            }
        }

        public DisplayMode Mode
        {
            get { return mode; }
            set
            {
                // Despite its name, old holds the requested value while it is adjusted to fit the
                // axis, not the previous mode.
                DisplayMode old = value;

                // A time-span scale forces Time on and Date off, and any other time scale forces
                // Date on and Time off; requesting Date on a time-span axis therefore stores Time
                // instead.
                if (Scale is CCScaleTime)
                {
                    if (Scale is CCScaleTimeSpan)
                    {
                        old |= DisplayMode.Time;
                        old &= ~DisplayMode.Date;
                    }
                    else
                    {
                        old |= DisplayMode.Date;
                        old &= ~DisplayMode.Time;
                    }
                }
                else if (axis.Horizontal)
                {
                    // A horizontal axis without a time scale never keeps Time, Date or Range.
                    old &= ~(DisplayMode.Time | DisplayMode.Date | DisplayMode.Range);
                }


                // The comparison runs after adjustment, so a request that normalises to the
                // current flags raises nothing.
                if (mode != old)
                {
                    mode = old;
                    OnChanged();
                }
            }
        }

        public bool SmallScale
        {
            get { return (Mode & DisplayMode.Small) != 0; }
            set
            {
                if (value)
                    Mode |= DisplayMode.Small;
                else
                    Mode &= ~DisplayMode.Small;
            }
        }

        bool grid = true;
        public bool Grid
        {
            get { return grid; }
            set
            {
                bool old = grid;
                grid = value;

                if (old != grid)
                    OnChanged();
            }
        }

        public bool ScaleAuto
        {
            get { return !ScaleManual; }
            set { ScaleManual = !value; }
        }

        public bool ScaleManual
        {
            get { return bScaleManual; }
            set
            {
                bool old = bScaleManual;
                bScaleManual = value;

                if (value != old)
                {
                    // Switching to manual turns null bounds into empty strings, and each
                    // replacement raises its own change event.
                    if (value)
                    {
                        if (MinValueManual == null)
                            MinValueManual = String.Empty;
                        
                        if (MaxValueManual == null)
                            MaxValueManual = String.Empty;
                    }                 

                    // Also mirrored onto the axis's unconfirmed flag; events follow for both
                    // ScaleManual and ScaleAuto, since ScaleAuto is its inverse.
                    axis.bScaleManualUnconfirmed = value;
                    OnChanged();
                    OnChanged("ScaleAuto");
                }
            }
        }

        public string MinValueManual
        {
            get { return minValueManual; }
            set
            {
                String old = minValueManual;
                minValueManual = value;

                if (value != old)
                    OnChanged();
            }
        }

        public string MaxValueManual
        {
            get { return maxValueManual; }
            set
            {
                String old = maxValueManual;
                maxValueManual = value;

                if (value != old)
                    OnChanged();
            }
        }

        CurveData.Helper.CColor colour = CurveData.Helper.CColor.Black;
        public CurveData.Helper.CColor Colour
        {
            get
            {
                return colour;
            }
            set
            {
                // Passes the value to Update on the held colour object instead of replacing the
                // reference, and raises no change event here.
                Colour.Update(value);
            }
        }




        /// <summary>
        /// The new instance is bound to the given axis, so the copied Mode is re-normalised for
        /// that axis's scale.
        /// </summary>
        internal CAxisProperty Clone(CCAxis ax)
        {
            CAxisProperty prop = new CAxisProperty(ax);
            UpdateOther(prop);
            return prop;
        }

        internal void UpdateOther(CAxisProperty prop)
        {
            // Batches this instance's notifications; the assignments below go through prop's
            // setters, which apply prop's own normalisation and raise prop's own events.
            BeginUpdate();

            prop.Name = Name;
            prop.Grid = this.grid;
            // ScaleManual is assigned before the bounds, so its null-to-empty replacement is then
            // overwritten by the copied bound values.
            prop.Mode = this.Mode;                        
            prop.LabelRotationAngle = this.LabelRotationAngle;
            prop.ScaleManual = this.ScaleManual;
            prop.MinValueManual = this.MinValueManual;          
            prop.MaxValueManual = this.MaxValueManual;
            prop.Colour = this.Colour;
            // Copies the getter's result, so a unit inherited from this axis's time scale is
            // stored explicitly in prop.
            prop.Unit = this.Unit;  

            EndUpdate();
        }

        private void OnChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            // During a batch only the name is recorded; changing Grid and then Mode leaves just
            // "Mode" for EndUpdate to raise.
            if (collectChanges)
                changed = propertyName;
            else if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void BeginUpdate()
        {
            // Batches do not nest; a second BeginUpdate before EndUpdate throws.
            if (collectChanges)
                throw new CCInvalidArgumentException("EndUpdate nicht aufgerufen?");

            collectChanges = true;
            changed = null;
        }

        public void EndUpdate()
        {
            if (!collectChanges)
                throw new CCInvalidArgumentException("EndUpdate nicht aufgerufen?");

            collectChanges = false;

            // A batch with no changes raises nothing; otherwise one event is raised, named for the
            // last change.
            if (!String.IsNullOrEmpty(changed))
            {           
                OnChanged(changed);
                changed = null;
            }
        }    
    }
}
