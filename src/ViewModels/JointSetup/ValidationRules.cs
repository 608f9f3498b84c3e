/*
 * Three WPF validation rules check text typed into input fields, each reading its settings from a
 * wrapper object assigned to its ValidationWrapper property. Each Validate runs its checks in a
 * fixed order and returns the first failing ValidationResult, or a valid result with no content
 * when every check passes. Messages are built from resource strings and the wrapper's
 * PropertyName, or the "this field" resource when no name is set. The string rule checks required
 * text, a forbidden first character and a length cap. The time rule checks integer bounds and an
 * hours-plus-minutes limit, and the temperature rule checks a converted range and limits taken
 * from other fields. With no wrapper assigned, every check is skipped and the value passes.
 */
using System;
using System.Linq;
using Insight.ArcReachHeaterData.UI.Common.Helpers;

namespace Insight.ArcReachHeaterData.UI.ViewModels.JointSetup 
{
    /// <summary>
    /// Validates free text in three steps: required, forbidden first character, then maximum
    /// length.
    /// </summary>
    public class ValidationRuleStringRule : System.Windows.Controls.ValidationRule
    {
        public ValidationBaseWrapper ValidationWrapper { get; set; }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Null or whitespace-only text fails here. A null value makes Trim throw and a
            // non-string value makes the cast throw, and the catch below reports both as required
            // failures too.
            if (ValidationWrapper != null && ValidationWrapper.IsRequired)
            {
                try
                {
                    if (string.IsNullOrEmpty(((string)value).Trim()))
                    {
                        return new System.Windows.Controls.ValidationResult(false,
                           string.Format("{0} {1}.",
                           string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                           Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                           Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_is_required)
                            );
                    }
                }
                catch
                {
                    return new System.Windows.Controls.ValidationResult(false,
                        string.Format("{0} {1}.",
                        string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                        Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                        Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_is_required)
                         );
                }
            }
            // StartsWithInvalid is a set of forbidden leading characters: with "-_", the text
            // "-abc" fails while "a-bc" passes. Only the first character of the untrimmed text is
            // tested, so " -abc" passes, and null or empty text skips the test.
            if (ValidationWrapper != null && !string.IsNullOrEmpty(ValidationWrapper.StartsWithInvalid))
            {
                var inputString = (string)value;
                if (!string.IsNullOrEmpty(inputString) && ValidationWrapper.StartsWithInvalid.Contains(inputString.Substring(0, 1)))
                {
                    var message = string.Format(Insight.ArcReachHeaterData.UI.Properties.Resources.Error_Common_InValidCharacter,
                        string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                        Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                        ValidationWrapper.StartsWithInvalid);

                    return new System.Windows.Controls.ValidationResult(false,
                                           message);
                }
            }


            // Any exception in the length check is swallowed, and the value then passes.
            try
            {
                if (ValidationWrapper != null && value != null)
                {
                    if (ValidationWrapper.MaxLength != null)
                    {
                        // A length equal to MaxLength passes: with 10, ten characters pass and
                        // eleven fail. This message has no trailing period, unlike the required
                        // message.
                        if (((string)value).Length > ValidationWrapper.MaxLength)
                        {
                            return new System.Windows.Controls.ValidationResult(false,
                          string.Format("{0} {1} {2}",
                          string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                          Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                          Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_less_than_equal, ValidationWrapper.MaxLength.Value)
                           );
                        }
                    }
                }
            }
            catch
            { };

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Validates integer text for time fields. When required, the text must be present and within
    /// Min and Max; when MaxTimespanMinutes is set, the typed number combined with the companion
    /// field's hours or minutes must not exceed that limit.
    /// </summary>
    public class ValidationRuleTimeSpan : System.Windows.Controls.ValidationRule
    {
        public ValidationTimeSpanWrapper ValidationWrapper { get; set; }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // The Max and Min checks sit inside this required block, so with IsRequired false they
            // never run.
            if (ValidationWrapper != null && ValidationWrapper.IsRequired)
            {
                try
                {
                    if (string.IsNullOrEmpty(((string)value).Trim()))
                    {
                        // For a field named by the hours or minutes resource, the message also
                        // carries the Valdation_enter_zero resource text.
                        if(ValidationWrapper.PropertyName == Insight.ArcReachHeaterData.UI.Properties.Resources.Joint_Settings_Hours ||
                            ValidationWrapper.PropertyName == Insight.ArcReachHeaterData.UI.Properties.Resources.Joint_Settings_Minutes)
                        {
                            return new System.Windows.Controls.ValidationResult(false,
                           string.Format("{0} {1}.",
                           string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                           Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                           Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_is_required + " " + Insight.ArcReachHeaterData.UI.Properties.Resources.Valdation_enter_zero)
                            );
                        }
                        return new System.Windows.Controls.ValidationResult(false,
                           string.Format("{0} {1}.", 
                           string.IsNullOrEmpty(ValidationWrapper.PropertyName) ? 
                           Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName, 
                           Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_is_required)
                            );
                    }
                    if (ValidationWrapper != null && value != null)
                    {
                        if (ValidationWrapper.Max != null)
                        {
                            int? x = null;
                            // int.Parse accepts surrounding spaces and a leading sign; text such
                            // as "5a" throws FormatException, and the catch below turns it into
                            // the required message rather than a format message.
                            if (((string)value).Length > 0) {x = int.Parse((string)value);  }

                            // Max is inclusive: with Max 23, 23 passes and 24 fails.
                            if (x > ValidationWrapper.Max.Value)
                            {
                                // When PropertyName is set, the format string is PropertyName
                                // joined to the Validation_max resource, filled with " Value" and
                                // Max; the concatenation belongs only to the else branch of the
                                // conditional.
                                return new System.Windows.Controls.ValidationResult(false,
                             string.Format(
                                string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                                Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName +  Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_max,
                                (" Value"), ValidationWrapper.Max)
                              );
                            }
                        }
                    }
                    if (ValidationWrapper != null && value != null)
                    {
                        if (ValidationWrapper.Min != null)
                        {
                            int? x = null;
                            if (((string)value).Length > 0) { x = int.Parse((string)value); }

                            // Min is inclusive too: with Min 0, 0 passes and -1 fails.
                            if (x < ValidationWrapper.Min.Value)
                            {
                                return new System.Windows.Controls.ValidationResult(false,
                             string.Format(
                                 string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                                     Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName + Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_min,
                                     (" Value"), ValidationWrapper.Min)
                              );
                            }
                        }
                    }
                }
                catch
                {
                    // Every exception in the required block, whether from a null or non-string
                    // value or from int.Parse, ends here with the required message.
                    return new System.Windows.Controls.ValidationResult(false,
                       string.Format("{0} {1}.",
                       string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                       Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                       Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_is_required)
                        );
                }
            }
           
            // Runs whether or not the field is required. At most one of the two checks below
            // applies: with IsHour true the typed number is hours and is paired with Minute,
            // otherwise it is minutes and is paired with Hour.
            try
            {
                if (ValidationWrapper != null && value != null)
                {
                    if (ValidationWrapper.MaxTimespanMinutes != null)
                    {
                        int? enteredValue = null;
                        // Empty text leaves enteredValue null. Reading its Value below then throws,
                        // and the catch lets the value pass. Text that is not a number fails.
                        if (((string)value).Length > 0) { enteredValue = int.Parse((string)value); }

                        // MaxTimespanMinutes is in minutes, so 720 gives a 12-hour limit. The
                        // message reports maxTimeSpan.TotalHours, so a limit of 90 is shown as 1.5.
                        var maxTimeSpan = new TimeSpan(0, ValidationWrapper.MaxTimespanMinutes.Value, 0);


                        if (ValidationWrapper != null && value != null)
                        {
                            // Minutes field, with Hour holding the other field's hours. With a
                            // 720-minute limit, Hour 11 and 45 typed give 705 and pass, while Hour
                            // 12 and 1 typed give 721 and fail.
                            if (ValidationWrapper.Hour != null)
                            {
                                if (ValidationWrapper.IsHour == null || !ValidationWrapper.IsHour.Value)
                                { 
                                var timeSpanNow = new TimeSpan(ValidationWrapper.Hour.Value, enteredValue.Value, 0);
                                if (timeSpanNow.TotalMinutes > maxTimeSpan.TotalMinutes)
                                {
                                    return new System.Windows.Controls.ValidationResult(false,
                                 string.Format(
                                    Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_timespan,
                                    ValidationWrapper.PropertyName, maxTimeSpan.TotalHours)
                                  );
                                }
                            }

                            }
                        }
                        if (ValidationWrapper != null && value != null)
                        {
                            // Hours field, with the typed hours paired with Minute. With a
                            // 720-minute limit, 12 typed and Minute 30 give 750 and fail, while 11
                            // and Minute 59 give 719 and pass.
                            if (ValidationWrapper.Minute != null)
                            {
                                if (ValidationWrapper.IsHour != null && ValidationWrapper.IsHour.Value)
                                {
                                    var currTs = new TimeSpan(enteredValue.Value, ValidationWrapper.Minute.Value, 0);
                                    if (currTs.TotalMinutes > maxTimeSpan.TotalMinutes)
                                    {
                                        return new System.Windows.Controls.ValidationResult(false,
                                     string.Format(
                                        Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_timespan,
                                        ValidationWrapper.PropertyName, maxTimeSpan.TotalHours)
                                      );
                                    }
                                }
                            }
                        }



                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                // Text such as "12a", or a number beyond the int range, fails with the parser's
                // message appended; any other exception is swallowed by the next catch and the
                // value passes.
                return new System.Windows.Controls.ValidationResult(false, "Illegal characters or " + ex.Message);
            }
            catch
            { };

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }


    /// <summary>
    /// Validates integer temperatures in up to three stages: required text, a range from Min and
    /// Max converted to the display scale, and limits taken from other fields through MaxThanField
    /// and MinThanField. Every stage that applies runs in turn, so a value can pass the range and
    /// still fail a field limit.
    /// </summary>
    public class ValidationTempRule : System.Windows.Controls.ValidationRule
    {
        public ValidationMinMaxWrapper ValidationWrapper { get; set; }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // These fixed bounds replace the converted Min and Max only for the field named by the
            // Settings_RampDownRate resource, and the current temperature scale picks which pair
            // is used.
            int maxC = 5555;
            int  minC = 6;
            int maxF =9999;
            int  minF = 10;
            // resultValue starts at 0 and is replaced by the range check and by each check on
            // bounds taken from other fields, which parse the typed value themselves.
            int? resultValue = 0;
            // value as string gives null for a non-string value, so a null, non-string or empty
            // value fails when required. Whitespace is not trimmed here, unlike the other rules,
            // so "  " gets past this check.
            if (ValidationWrapper != null && ValidationWrapper.IsRequired)
            {
                if (string.IsNullOrEmpty(value as string))
                {
                    return new System.Windows.Controls.ValidationResult(false,
                      string.Format("{0} {1}.",
                      string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                      Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                      Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_is_required)
                       );
                }
            }

            if (ValidationWrapper != null )
            {
                // The range check needs both Min and Max and non-empty text; empty text skips it.
                if (ValidationWrapper.Min!=null && ValidationWrapper.Max !=null)
                {
                    if (value != null && (string)value!="")
                    {
                        // A parse failure ends validation here with the parser's message.
                        var parseFailure = ParseTypedValue((string)value, out resultValue);
                        if (parseFailure != null) { return parseFailure; }

                        // Min and Max are passed in as Celsius and converted to the scale in
                        // AppContext.Settings.TemperatureScale, so the bounds checked and shown
                        // follow the user's scale.
                        decimal? tmpMax = TemperatureHelpers.ConvertTemperature(ValidationWrapper.Max, "C",
                                      Insight.ArcReachHeaterData.UI.Common.AppContext.Settings.TemperatureScale, 2);
                        decimal? tmpMin = TemperatureHelpers.ConvertTemperature(ValidationWrapper.Min, "C",
                                      Insight.ArcReachHeaterData.UI.Common.AppContext.Settings.TemperatureScale, 2);

                        if (ValidationWrapper.PropertyName == Insight.ArcReachHeaterData.UI.Properties.Resources.Settings_RampDownRate)
                        {

                            if (Insight.ArcReachHeaterData.UI.Common.AppContext.Settings.TemperatureScale == "C")
                            {
                                tmpMax = maxC; 
                                tmpMin = minC;
                            }
                            else 
                            {
                                tmpMax = maxF;
                                tmpMin = minF;
                            }

                        }

                        // Both bounds are floored before comparing with the whole-number input. A
                        // converted Min of 10.4 becomes 10, so 10 passes; a converted Max of
                        // 100.75 becomes 100, so 101 fails. The message shows the floored values.
                        if (resultValue < Math.Floor(tmpMin.Value) || resultValue > Math.Floor(tmpMax.Value))
                        {
                            return new System.Windows.Controls.ValidationResult(false,
                             string.Format("{0} {1}: {2} {3} {4} {5}.", Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_please_enter,
                             string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                               Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                               Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_in_the_range, Math.Floor(tmpMin.Value),
                               Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_and, Math.Floor(tmpMax.Value))
                              );
                        }
                    }
                }
            }

            if (ValidationWrapper != null)
            {
                // Only an upper limit from another field applies here: the typed value may equal
                // MaxThanField but not exceed it, and empty text passes.
                if (ValidationWrapper.MaxThanField != null)
                {
                    if (ValidationWrapper.MinThanField == null)
                    {
                        if (value != null)
                        {
                            if (string.IsNullOrEmpty((string)value))
                            {
                                resultValue = null;
                            }
                            else
                            {
                                var parseFailure = ParseTypedValue((string)value, out resultValue);
                                if (parseFailure != null) { return parseFailure; }
                                // With MaxThanField 80, typing 81 fails. The message names the
                                // other field through EvalPropertyNameMax when set, or else uses
                                // the Validation_min_greaterthan_max resource; PropertyName is
                                // used as is, with no "this field" fallback.
                                if (resultValue > ValidationWrapper.MaxThanField.Value)
                                {
                                    if (ValidationWrapper.EvalPropertyNameMax != null)
                                    {
                                        return new System.Windows.Controls.ValidationResult(false,
                                     string.Format("{0} can't be greater than {1}.",
                                       ValidationWrapper.PropertyName,
                                       ValidationWrapper.EvalPropertyNameMax));
                                    }
                                    else
                                    {
                                        return new System.Windows.Controls.ValidationResult(false,
                                     string.Format("{0} {1}.",
                                       ValidationWrapper.PropertyName,
                                       Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_min_greaterthan_max));
                                    }
                                }
                            }
                        }
                    }
                }
            }


            if (ValidationWrapper != null)
            {
                // Only a lower limit from another field applies here, mirroring the block above:
                // the typed value may equal MinThanField but not go below it.
                if (ValidationWrapper.MinThanField != null)
                {
                    if (ValidationWrapper.MaxThanField == null)
                    {
                        if (value != null)
                        {
                            if (string.IsNullOrEmpty((string)value))
                            {
                                resultValue = null;
                            }
                            else
                            {
                                var parseFailure = ParseTypedValue((string)value, out resultValue);
                                if (parseFailure != null) { return parseFailure; }
                                if (resultValue < ValidationWrapper.MinThanField.Value)
                                {
                                    // The message names the other field through
                                    // EvalPropertyNameMin when set, or else appends the
                                    // Validation_max_greaterthan_min resource.
                                    if (ValidationWrapper.EvalPropertyNameMin != null)
                                    {
                                        return new System.Windows.Controls.ValidationResult(false,
                                     string.Format("{0} can't be less than {1}.",
                                       ValidationWrapper.PropertyName,
                                       ValidationWrapper.EvalPropertyNameMin));
                                    }
                                    else
                                    {
                                        return new System.Windows.Controls.ValidationResult(false,
                                     string.Format("{0} {1}.",
                                       ValidationWrapper.PropertyName,
                                       Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_max_greaterthan_min));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // With both bounds set, the two blocks above are skipped, so the typed value is parsed
            // here, as they parse it. Empty text gives a null resultValue, which never fails, since
            // lifted comparisons return false.
            if (ValidationWrapper != null)
            {
                if (ValidationWrapper.MaxThanField != null)
                {
                    if (ValidationWrapper.MinThanField != null)
                    {
                        if (value != null)
                        {
                            var parseFailure = ParseTypedValue((string)value, out resultValue);
                            if (parseFailure != null) { return parseFailure; }
                            // Both limits are inclusive: with MinThanField 50 and MaxThanField
                            // 200, 50 and 200 pass while 49 and 201 fail. The message names both
                            // other fields through EvalPropertyNameMin and EvalPropertyNameMax.
                            if ((resultValue > ValidationWrapper.MaxThanField.Value) ||
                            (resultValue < ValidationWrapper.MinThanField.Value))
                            {
                                return new System.Windows.Controls.ValidationResult(false,
                            string.Format("{0} {1} {2} {3} {4}.",
                              string.IsNullOrEmpty(ValidationWrapper.PropertyName) ?
                               Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_thisfield : ValidationWrapper.PropertyName,
                               Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_between,
                              ValidationWrapper.EvalPropertyNameMin,
                              Insight.ArcReachHeaterData.UI.Properties.Resources.Validation_and,
                              ValidationWrapper.EvalPropertyNameMax));
                            }
                        }
                    }
                }
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }

        /// <summary>
        /// Parses the typed text; empty text gives null. Non-numeric text and numbers outside the
        /// int range both give a failure, with the parser's own message appended, and null when the
        /// text parses.
        /// </summary>
        private static System.Windows.Controls.ValidationResult ParseTypedValue(string text, out int? typedValue)
        {
            // An out parameter must be assigned on every path, so it is cleared first and stays
            // null on empty text and on failure.
            typedValue = null;
            try
            {
                // int.Parse accepts surrounding spaces and a leading sign; decimal text such as
                // "12.5" throws FormatException and fails.
                if (!string.IsNullOrEmpty(text)) { typedValue = int.Parse(text); }
            }
            catch (Exception ex)
            {
                return new System.Windows.Controls.ValidationResult(false, "Illegal characters or " + ex.Message);
            }
            return null;
        }
    }
}
