/*
 * Sets a counter's expiry date from a single interval type. The date arithmetic is delegated to
 * CountersUtil, using the current time as the starting point. Clone, Fill and Update carry the
 * interval type along with the base state.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
	/// <summary>
	/// Управление датой сгорания счетчика с примитивным указанием интервала
	/// </summary>
	public class SimplePeriodControl : CounterPeriodControl
	{
		public SimplePeriodControl()
		{
		}

		public SimplePeriodControl(DateTime expireDate, IntervalType intervalType) : base(expireDate)
		{
			this.intervalType = intervalType;
		}

		/// <summary>
		/// Тип интервала
		/// </summary>
		public virtual IntervalType IntervalType
		{
			get { return intervalType; }
			set { intervalType = value; }
		}

		protected override void InitDate()
		{
			InitDate(DateTime.Now);
		}

		/// <summary>
		/// The current date is a parameter so the next expiry can be computed from any moment,
		/// while the override passes DateTime.Now.
		/// </summary>
		protected void InitDate(DateTime currentDate)
		{
			ExpireDate = CountersUtil.GetNextDate(intervalType, currentDate);
		}

		protected override DateTime GetInitTime()
		{
			return CountersUtil.GetInitTime(intervalType, DateTime.Now);
		}

		public override CounterPeriodControl Clone()
		{
			// The constructor already sets the date and interval, and Fill then copies the base
			// state and the interval again.
			var clone = new SimplePeriodControl(ExpireDate, intervalType);

			Fill(clone);

			return clone;
		}

		public override void Fill(CounterPeriodControl destination)
		{
			var periodControl = ValidateClass<SimplePeriodControl>(destination);

			base.Fill(destination);

			periodControl.intervalType = intervalType;
		}

		public override void Update(IUpdatable template)
		{
			base.Update(template);

			var periodControl = ValidateClass<SimplePeriodControl>(template);

			// The template's interval type replaces this instance's value after the base update
			// has run.
			intervalType = periodControl.intervalType;
		}

		private IntervalType intervalType;
	}
}
