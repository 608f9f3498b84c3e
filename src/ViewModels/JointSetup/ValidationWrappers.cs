/*
 * Hold the settings that the validation rules read, as WPF dependency properties so each setting
 * can be given in XAML or through a data binding. The base class carries the field name, the
 * required flag, a length cap and forbidden leading characters. ValidationTimeSpanWrapper adds
 * integer bounds and the companion hour or minute value for combined time limits.
 * ValidationMinMaxWrapper adds decimal bounds, plus limits copied from other fields together with
 * those fields' names. Every getter reads through GetPropertyValue, which returns null in place of
 * an exception from GetValue.
 */
using System.Windows;

namespace Insight.ArcReachHeaterData.UI.ViewModels.JointSetup
{
    /// <summary>
    /// Holds the settings shared by all three rules; ValidationRuleStringRule uses this type
    /// directly.
    /// </summary>
    public class ValidationBaseWrapper : DependencyObject
    {

        #region "properties"

        /// <summary>
        /// The name shown in messages; when it is null or empty, most messages use the "this field"
        /// resource instead.
        /// </summary>
        public string PropertyName
        {
            get { return (string)GetPropertyValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        /// <summary>
        /// When true, each rule tests for empty text before any other check.
        /// </summary>
        public bool IsRequired
        {
            get { return (bool)GetPropertyValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        /// <summary>
        /// Maximum text length, inclusive; null turns the length check off.
        /// </summary>
        public int? MaxLength
        {
            get { return (int?)GetPropertyValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        /// <summary>
        /// Each character in this string is forbidden as the first character of the text; null or
        /// empty turns the check off.
        /// </summary>
        public string StartsWithInvalid
        {
            get { return (string)GetPropertyValue(StartsWithInvalidProperty); }
            set { SetValue(StartsWithInvalidProperty, value); }
        }


        #endregion "properties"

        #region "Property registration"
        /// <summary>
        /// An unset string or nullable property reads as null, which the rules treat as turning
        /// that check off.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.Register("PropertyName",
                                        typeof(string),
                                        typeof(ValidationBaseWrapper),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register("IsRequired",
                                        typeof(bool),
                                        typeof(ValidationBaseWrapper),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MaxLengthProperty =
          DependencyProperty.Register("MaxLength",
                                      typeof(int?),
                                      typeof(ValidationBaseWrapper),
                                      new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty StartsWithInvalidProperty =
          DependencyProperty.Register("StartsWithInvalid",
                                      typeof(string),
                                      typeof(ValidationBaseWrapper),
                                      new FrameworkPropertyMetadata(null));

        #endregion "Property registration"

        #region "Helpers"

        /// <summary>
        /// Turns any exception from GetValue into null, so a nullable getter then reads the same as
        /// an unset setting.
        /// </summary>
        internal object GetPropertyValue(DependencyProperty property)
        {
            try
            {
                return GetValue(property);
            }
            catch
            {
            }
            return null;
        }

        #endregion "Helpers"
    }

    /// <summary>
    /// Settings for ValidationRuleTimeSpan.
    /// </summary>
    public class ValidationTimeSpanWrapper : ValidationBaseWrapper
    {
        /// <summary>
        /// True when the bound field holds hours, so the typed value is paired with Minute; false
        /// or null means it holds minutes and is paired with Hour.
        /// </summary>
        public bool? IsHour
        {
            get { return (bool?)GetPropertyValue(IsHourProperty); }
            set { SetValue(IsHourProperty, value); }
        }

        /// <summary>
        /// Inclusive integer bounds, checked only when IsRequired is true.
        /// </summary>
        public int? Min
        {
            get { return (int?)GetPropertyValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public int? Max
        {
            get { return (int?)GetPropertyValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// Value of the companion hours field, used when this field holds minutes.
        /// </summary>
        public int? Hour
        {
            get { return (int?)GetPropertyValue(HourProperty); }
            set { SetValue(HourProperty, value); }
        }

        /// <summary>
        /// Value of the companion minutes field, used when this field holds hours.
        /// </summary>
        public int? Minute
        {
            get { return (int?)GetPropertyValue(MinuteProperty); }
            set { SetValue(MinuteProperty, value); }
        }

        /// <summary>
        /// Limit on hours and minutes combined, in minutes; null turns the combined check off.
        /// </summary>
        public int? MaxTimespanMinutes
        {
            get { return (int?)GetPropertyValue(MaxTimespanMinutesProperty); }
            set { SetValue(MaxTimespanMinutesProperty, value); }
        }

        #region "Property Registration"
        public static readonly DependencyProperty IsHourProperty =
          DependencyProperty.Register("IsHour",
                                      typeof(bool),
                                      typeof(ValidationTimeSpanWrapper),
                                      new FrameworkPropertyMetadata(null));

        /// <summary>
        /// ValidationMinMaxWrapper also registers the names Min and Max, with decimal? type; each
        /// registration belongs to its own owner type, so the two do not clash.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
          DependencyProperty.Register("Min",
                                      typeof(int?),
                                      typeof(ValidationTimeSpanWrapper),
                                      new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max",
                                        typeof(int?),
                                        typeof(ValidationTimeSpanWrapper),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty HourProperty =
            DependencyProperty.Register("Hour",
                                        typeof(int?),
                                        typeof(ValidationTimeSpanWrapper),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MinuteProperty =
            DependencyProperty.Register("Minute",
                                        typeof(int?),
                                        typeof(ValidationTimeSpanWrapper),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MaxTimespanMinutesProperty =
          DependencyProperty.Register("MaxTimespanMinutes",
                                      typeof(int?),
                                      typeof(ValidationTimeSpanWrapper),
                                      new FrameworkPropertyMetadata(null));

        #endregion "Property Registration"

    }

    /// <summary>
    /// Settings for ValidationTempRule.
    /// </summary>
    public class ValidationMinMaxWrapper : ValidationBaseWrapper
    {
        /// <summary>
        /// A range bound in Celsius, which the rule converts to the current scale and floors; Min
        /// and Max must both be set for the range check to run.
        /// </summary>
        public decimal? Min
        {
            get { return (decimal?)GetPropertyValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public decimal? Max
        {
            get { return (decimal?)GetPropertyValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// An upper limit taken from another field and compared with the typed value without
        /// conversion; when MinThanField is also set, both limits apply together.
        /// </summary>
        public decimal? MaxThanField
        {
            get { return (decimal?)GetPropertyValue(MaxThanFieldProperty); }
            set { SetValue(MaxThanFieldProperty, value); }
        }

        /// <summary>
        /// A lower limit taken from another field, used the same way as MaxThanField.
        /// </summary>
        public decimal? MinThanField
        {
            get { return (decimal?)GetPropertyValue(MinThanFieldProperty); }
            set { SetValue(MinThanFieldProperty, value); }
        }

        /// <summary>
        /// Name of the field supplying MaxThanField, used in the message; when it is null, a
        /// one-sided limit uses a resource text instead.
        /// </summary>
        public string EvalPropertyNameMax
        {
            get { return (string)base.GetPropertyValue(EvalPropertyNameMaxProperty); }
            set { SetValue(EvalPropertyNameMaxProperty, value); }
        }

        /// <summary>
        /// Name of the field supplying MinThanField, used in messages the same way.
        /// </summary>
        public string EvalPropertyNameMin
        {
            get { return (string)base.GetPropertyValue(EvalPropertyNameMinProperty); }
            set { SetValue(EvalPropertyNameMinProperty, value); }
        }

        #region "Property Registration"
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min",
                                        typeof(decimal?),
                                        typeof(ValidationMinMaxWrapper),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max",
                                        typeof(decimal?),
                                        typeof(ValidationMinMaxWrapper),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MaxThanFieldProperty =
           DependencyProperty.Register("MaxThanField",
                                       typeof(decimal?),
                                       typeof(ValidationMinMaxWrapper),
                                       new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MinThanFieldProperty =
           DependencyProperty.Register("MinThanField",
                                       typeof(decimal?),
                                       typeof(ValidationMinMaxWrapper),
                                       new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty EvalPropertyNameMaxProperty =
         DependencyProperty.Register("EvalPropertyNameMax",
                                     typeof(string),
                                     typeof(ValidationBaseWrapper),
                                     new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty EvalPropertyNameMinProperty =
      DependencyProperty.Register("EvalPropertyNameMin",
                                  typeof(string),
                                  typeof(ValidationBaseWrapper),
                                  new FrameworkPropertyMetadata(null));

        #endregion "Property Registration"
    }
}
