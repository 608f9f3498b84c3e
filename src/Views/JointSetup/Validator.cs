/*
 * Checks every data-bound local property of a WPF element and, recursively, of all its visual
 * descendants against the validation rules of its binding. Each failing binding is marked invalid
 * so its error shows, and true is returned only if no rule failed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Insight.ArcReachHeaterData.UI.Views.JointSetup
{
	public static class Validator
	{
		public static bool IsValid(DependencyObject parent)
		{
			// Validate all the bindings on the parent
			bool valid = true;
			var localValueEnumerator = parent.GetLocalValueEnumerator();
			while (localValueEnumerator.MoveNext())
			{
				DependencyProperty property = localValueEnumerator.Current.Property;
				if (BindingOperations.IsDataBound(parent, property))
				{
					var binding = BindingOperations.GetBinding(parent, property);
					foreach (var rule in binding.ValidationRules)
					{
						var expression = BindingOperations.GetBindingExpression(parent, property);
						// Each rule checks the property's current target value and gets a null
						// culture.
						var ruleResult = rule.Validate(parent.GetValue(property), null);
						if (!ruleResult.IsValid)
						{
							Validation.MarkInvalid(expression, new ValidationError(rule, expression, ruleResult.ErrorContent, null));
							valid = false;
						}
					}
				}
			}
			// Validate all the bindings on the children
			for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				if (!IsValid(child))
				{ valid = false; }
			}

			return valid;
		}
	}
}
