/*
 * Checks a counter's new value against optional inclusive minimum and maximum limits, and only
 * after the value has been computed, since ValidateBefore does nothing. ValidateAfter tests the
 * minimum first and then the maximum through CheckLimit. On the first breach, HandleOutOfLimit
 * throws a ValidatorException that shows the value and both limits. Clone, Fill and Update copy
 * the two limits between instances after the base class handles its own state. GetValuesDictionary
 * exposes the limits as strings.
 */
using System;
using System.Collections.Generic;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
	/// <summary>
	/// Класс, предназначенный для контроля значения счетчика максимальным и минимальным лимитами 
	/// </summary>
	public class LimitsValidator : AbstractValidator
	{
		public LimitsValidator()
		{
		}

		public LimitsValidator(decimal? maxValue, decimal? minValue)
		{
			this.maxValue = maxValue;
			this.minValue = minValue;
		}

		/// <summary>
		/// Максимальный лимит
		/// </summary>
		public virtual decimal? MaxValue
		{
			get { return maxValue; }
			set { maxValue = value; }
		}

		/// <summary>
		/// Минимальный лимит
		/// </summary>
		public virtual decimal? MinValue
		{
			get { return minValue; }
			set { minValue = value; }
		}

		/// <summary>
		/// The minimum is checked first, so a value can only report BELOW_MINIMUM_LIMIT even if the
		/// limits are inverted. A value equal to a limit passes both checks.
		/// </summary>
		public override void ValidateAfter(AbstractCounter counter, decimal oldValue, decimal newValue)
		{
			if (!CheckLimit(newValue, minValue, true))
			{
				HandleOutOfLimit(counter, newValue, ErrorCode.BELOW_MINIMUM_LIMIT);
				return;
			}
			if (!CheckLimit(newValue, maxValue, false))
			{
				HandleOutOfLimit(counter, newValue, ErrorCode.ABOVE_MAXIMUM_LIMIT);
				return;
			}
		}

		public override void ValidateBefore(AbstractCounter counter, decimal currentValue)
		{
			// Лимиты счетчиков проверяются только после расчета суммы по счетчику
		}

		/// <summary>
		/// Обработка выхода за лимиты
		/// </summary>
		/// <param name="counter">Счетчик</param>
		/// <param name="expectedValue">Ожидаемой значение</param>
		protected virtual void HandleOutOfLimit(AbstractCounter counter, decimal expectedValue, ErrorCode errorCode)
		{
			// This method has no normal exit. It throws either this exception or the
			// ValidatorException below.
			if (counter == null)
				throw new ArgumentNullException("counter");

			// An unset limit is shown as placeholder text, so the message always has all four
			// parts.
			string minValueString = minValue.HasValue ? counter.Format(minValue.Value) : "не задано";
			string maxValueString = maxValue.HasValue ? counter.Format(maxValue.Value) : "не задано";

			string errorText = string.Format(
				"{0}: Текущее значение: {1}; минимально допустимое значение: {2}; максимально допустимое значение {3}.",
				counter.Code, counter.Format(expectedValue), minValueString, maxValueString);

			throw new ValidatorException(errorText, errorText, errorCode);
		}

		/// <summary>
		/// Проверка предельных значений счетчика
		/// </summary>
		/// <param name="expectedValue">Ожидаемое значение</param>
		/// <param name="limit">Значение лимита</param>
		/// <param name="isMin">Является ли лимит - минимальным</param>
		/// <returns>Возвращает <c>true</c> в случае, если предельное значение счетчика относится к счетчику данного типы</returns>
		protected static bool CheckLimit(decimal expectedValue, decimal? limit, bool isMin)
		{
			// A null limit means no bound on that side, so any value passes.
			if (!limit.HasValue)
				return true;

			// Orders the pair so that a single min <= max test covers both cases. For example,
			// with minimum 10 and value 7, the test is 10 <= 7, which is false and so a breach.
			// With maximum 10 and value 7, the test is 7 <= 10, which is true.
			decimal? min = isMin ? limit : expectedValue;
			decimal? max = isMin ? expectedValue : limit;
			return min <= max;
		}

		public override AbstractValidator Clone()
		{
			LimitsValidator clone = new LimitsValidator();

			Fill(clone);

			return clone;
		}

		public override void Fill(AbstractValidator destination)
		{
			LimitsValidator validator = ValidateClass<LimitsValidator>(destination);

			base.Fill(destination);

			SimpleFieldsFill(validator);
		}

		private void SimpleFieldsFill(LimitsValidator validator)
		{
			validator.maxValue = maxValue;
			validator.minValue = minValue;
		}

		public override void Update(IUpdatable template)
		{
			base.Update(template);

			LimitsValidator validator = ValidateClass<LimitsValidator>(template);

			// The template's limits are copied into this instance, which is the reverse direction
			// of Fill.
			validator.SimpleFieldsFill(this);
		}

		public override IDictionary<string, string> GetValuesDictionary()
		{
			IDictionary<string, string> values = base.GetValuesDictionary();

			// An unset limit is stored as a null value rather than being left out, so both keys
			// are always added.
			values.Add("MaxValue", maxValue.HasValue ? maxValue.Value.ToString() : null);
			values.Add("MinValue", minValue.HasValue ? minValue.Value.ToString() : null);

			return values;
		}

		public override IDictionary<string, string> GetValuesDictionary(string format)
		{
			IDictionary<string, string> values = base.GetValuesDictionary();

			values.Add("MaxValue", maxValue.HasValue ? maxValue.Value.ToString(format) : null);
			values.Add("MinValue", minValue.HasValue ? minValue.Value.ToString(format) : null);
			
			return values;
		}

		/// <summary>
		/// Null means that side of the range is not enforced.
		/// </summary>
		private decimal? maxValue;
		private decimal? minValue;
	}
}
