/*
 * Base class for counters that track one decimal value, applied only to items named in its filter
 * list. Count runs these steps in order: check the item against the filter, reset the value if the
 * period has expired, skip offline requests that predate the last reset, and validate before the
 * change. It then applies the subclass's CountSpecific change. After that it does one of three
 * things: validates the result, clamps it to the limits in info mode, or raises out-of-limit
 * events. Limits come from active LimitsValidators: the smallest MaxValue and the largest
 * MinValue. When the remaining distance to a limit is exactly zero, the configured services are
 * added to ServiceRequestContext. Clone copies via Fill, while Update merges from a template.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Common;

namespace Brarovo.Card.Domain.BO
{
  /// <summary>
  /// Счетчик. Абстракный класс.
  /// </summary>
  public abstract class AbstractCounter : BaseUpdatableEntity, IRecursiveCloneable<AbstractCounter>, IValuesRetrievable
  {
    private string code;
    /// <summary>
    /// Protected so that subclasses can change it directly in CountSpecific.
    /// </summary>
    protected decimal counterValue;
    private decimal defaultValue;
    private CounterPeriodControl periodControl;
    private DateTime? lastResetTime;
    /// <summary>
    /// Ids of services that are added to the request context when the value reaches the minimum
    /// limit exactly. There is no initializer, so it is null until it is set. SimpleFieldsFill
    /// turns null into an empty list on the destination.
    /// </summary>
    private IList<Guid> minValueServices;
    /// <summary>
    /// Ids of services that are added to the request context when the value reaches the maximum
    /// limit exactly. There is no initializer, so it is null until it is set.
    /// </summary>
    private IList<Guid> maxValueServices;
    /// <summary>
    /// Text added, by ErrorCode, to the message of a ValidatorException raised after counting.
    /// </summary>
    private IDictionary<ErrorCode, string> customMessages = new Dictionary<ErrorCode, string>();
    private IList<string> filterItems = new List<string>();
    private IList<AbstractValidator> validators = new List<AbstractValidator>();
    /// <summary>
    /// When true, Count skips all validation and clamps the value into the limits instead.
    /// </summary>
    private bool infoMode;

    protected AbstractCounter()
    {
    }

    protected AbstractCounter(string code, IEnumerable<string> filterItems, decimal defaultValue)
    {
      this.code = code;
      // Copies the caller's sequence into a new list, so later changes to that sequence have no
      // effect. Null becomes an empty list, which means the counter applies to every item.
      this.filterItems = filterItems == null ? new List<string>() : new List<string>(filterItems);
      this.defaultValue = defaultValue;
      // The counter starts at the same value that ResetValue restores.
      counterValue = defaultValue;
    }

    /// <summary>
    /// Текущее значение.
    /// </summary>
    public virtual decimal CounterValue
    {
      get { return counterValue; }
      set { counterValue = value; }
    }

    /// <summary>
    /// Значение по умолчанию.
    /// </summary>
    public virtual decimal DefaultValue
    {
      get { return defaultValue; }
      set { defaultValue = value; }
    }

    /// <summary>
    /// Период сброса счетчика.
    /// </summary>
    public virtual CounterPeriodControl PeriodControl
    {
      get { return periodControl; }
      set { periodControl = value; }
    }

    /// <summary>
    /// Валидаторы
    /// </summary>
    public virtual IList<AbstractValidator> Validators
    {
      get { return validators; }
      // Null becomes an empty list, so the field is non-null after any assignment through this
      // setter.
      set { validators = value ?? new List<AbstractValidator>(); }
    }

    /// <summary>
    /// Айтемы, на которые действует данный счетчик.
    /// </summary>
    /// <remarks>
    /// Айтемы - это названия услуг, указанные в AttrItem для клиентских услуг в конфиге.
    /// </remarks>
    public virtual IList<string> FilterItems
    {
      get { return filterItems; }
      set { filterItems = value ?? new List<string>(); }
    }

    /// <summary>
    /// Код счетчика
    /// </summary>
    /// <remarks>
    /// Должен быть уникален среди всех счетчиков, использующих общую инфраструктуру.
    /// </remarks>
    public virtual string Code
    {
      get { return code; }
      set { code = value; }
    }

    /// <summary>
    /// Переопределяет сообщение об ошибке, дефолтное для данного счетчика.
    /// </summary>
    public virtual IDictionary<ErrorCode, string> CustomMessages
    {
      get { return customMessages; }
      set { customMessages = value; }
    }

    /// <summary>
    /// Время последнего сброса.
    /// </summary>
    public virtual DateTime? LastResetTime
    {
      get { return lastResetTime; }
      set { lastResetTime = value; }
    }

    /// <summary>
    /// Список услуг, при достижении которыми, счетчик был достигнут минимума
    /// </summary>
    public virtual IList<Guid> MinValueServices
    {
      get { return minValueServices; }
      set { minValueServices = value; }
    }

    /// <summary>
    /// Список услуг, при достижении которыми, счетчик был достигнут максимума
    /// </summary>
    public virtual IList<Guid> MaxValueServices
    {
      get { return maxValueServices; }
      set { maxValueServices = value; }
    }

    /// <summary>
    /// Информационный режим
    /// </summary>
    public virtual bool InfoMode
    {
      get { return infoMode; }
      set { infoMode = value; }
    }

    /// <summary>
    /// Тип счётчика
    /// </summary>
    public virtual CounterType CounterType { get; set; }

    /// <summary>
    /// Изменяет значение счетчика в зависимости от его типа.
    /// </summary>
    protected abstract void CountSpecific(string item, decimal value, bool isSource);

    public abstract AbstractCounter Clone();

    /// <summary>
    /// Возвращает флаг применимости счетчика к переданному айтему.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public virtual bool IsApplicable(string item)
    {
      // Example: filter items ["A", "B"] apply to "A" but not to "C". An empty filter applies to
      // "C" as well.
      if (filterItems == null || filterItems.Count == 0)
      {
        // NOTE: это нужно для того, чтобы списки айтемов могли быть пустыми и были подходящими для всех айтемов.
        return true;
      }

      return filterItems.Contains(item);
    }

    /// <summary>
    /// Runs the period check first, so a value that is due for reset is reset before it is read.
    /// </summary>
    public virtual decimal GetValidatedValue()
    {
      CheckValue();
      return counterValue;
    }

    /// <summary>
    /// CheckValue passes this method to the period control as its reset callback. The time it
    /// records is what ShouldCount compares against later.
    /// </summary>
    public virtual void ResetValue(DateTime resetTime)
    {
      counterValue = defaultValue;
      lastResetTime = resetTime;
    }

    /// <summary>
    /// Проводит счет.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="value"></param>
    /// <param name="isSource">Является ли данный актор источником транзакции.</param>
    /// <param name="additionalValidators">Дополнительные валидаторы</param>
    public virtual void Count(
      string item,
      decimal value,
      bool isSource,
      IEnumerable<AbstractValidator> additionalValidators)
    {
      if (!IsApplicable(item))
      {
        return;
      }

      // Runs before ShouldCount, so LastResetTime already includes any reset triggered by this
      // call.
      CheckValue();
      // An offline request is skipped when it was processed before the last reset. Example: reset
      // at 10:00, request processed at 09:59 and counted at 10:05, so nothing changes.
      if (!ShouldCount())
      {
        return;
      }

      // Evaluated once, so the checks before and after the change use the same decision.
      var shouldValidate = ShouldValidate();
      
      if (shouldValidate)
      {
        ValidateBefore(additionalValidators);
      }

      // The value before the change, given to the after-validators and shown as CurrentValue in
      // their error parameters.
      var oldValue = counterValue;
      CountSpecific(item, value, isSource);

      if (shouldValidate)
      {
        ValidateAfter(additionalValidators, oldValue);
      }
      else if (infoMode)
      {
        NormalizeCurentValue();
      }
      else
      {
        // Applies to offline requests that are not in info mode. The changed value is kept even
        // past a limit, and only out-of-limit events are raised.
        CheckLimitViolation();
      }

      // Both calls go through GetValidatedValue and read the updated value. Example: max 100 and
      // value 100 leave 0, so the max services are registered. A value of 99 or 101 registers
      // nothing.
      RegisterAdditionalServices(GetLeftMaxValue(), GetActiveMaxValueServices());
      RegisterAdditionalServices(GetLeftMinValue(), GetActiveMinValueServices());
    }

    /// <summary>
    /// Возвращает неудаленные валидаторы данного счетчика.
    /// </summary>
    /// <returns></returns>
    public virtual IList<AbstractValidator> GetActiveValidators()
    {
      return GetNotDeletedEntities(validators);
    }

    /// <summary>
    /// Возвращает неудаленный контроллер периода сброса данного счетчика.
    /// </summary>
    /// <returns></returns>
    public virtual CounterPeriodControl GetActivePeriodControl()
    {
      return GetNotDeletedEntity(periodControl);
    }

    /// <summary>
    /// Возвращает максимальное значение счетчика среди валидаторов.
    /// </summary>
    /// <returns></returns>
    public virtual decimal? GetMaxLimit()
    {
      // Only validators of type LimitsValidator contribute. Other validators add no limit.
      var allMaxes = from validator in GetActiveValidators().OfType<LimitsValidator>()
                     select validator.MaxValue;

      if (!allMaxes.Any())
      {
        return null;
      }

      // The smallest maximum is the one that binds. Maxima of 100 and 50 give 50, and no
      // LimitsValidator gives null.
      var minMax = allMaxes.Min();

      return minMax;
    }

    /// <summary>
    /// Возвращает доступное значение счетчика максимума.
    /// </summary>
    public virtual decimal? GetLeftMaxValue()
    {
      var maxLimit = GetMaxLimit();
      if (!maxLimit.HasValue)
      {
        return null;
      }

      // Room left below the maximum. It is negative once the value exceeds the limit. Example: max
      // 50 and value 30 give 20.
      return maxLimit - GetValidatedValue();
    }

    /// <summary>
    /// Возвращает минимальное значение счетчика среди валидаторов.
    /// </summary>
    /// <returns></returns>
    public virtual decimal? GetMinLimit()
    {
      var allMins = from validator in GetActiveValidators().OfType<LimitsValidator>()
                    select validator.MinValue;

      if (!allMins.Any())
      {
        return null;
      }

      // The largest minimum is the one that binds. Minima of 0 and 10 give 10.
      var maxMin = allMins.Max();

      return maxMin;
    }

    /// <summary>
    /// Возвращает доступное значение счетчика миниума.
    /// </summary>
    public virtual decimal? GetLeftMinValue()
    {
      var minLimit = GetMinLimit();
      if (!minLimit.HasValue)
      {
        return null;
      }

      // Room left above the minimum. Example: value 30 and min 10 give 20. A value below the
      // minimum gives a negative number.
      return GetValidatedValue() - minLimit;
    }

    /// <summary>
    /// Sum format by default. AccountableCounter switches this and the format mask to integer
    /// amounts.
    /// </summary>
    public virtual string Format(decimal value)
    {
      return FormatHelper.FormatSum(value);
    }

    public virtual string GetFormatMask()
    {
      return FormatHelper.SumFormat; 
    }

    /// <summary>
    /// Проверяет значение счетчика при необходимости сбрасывая его.
    /// </summary>
    protected virtual void CheckValue()
    {
      // Without a period control the value is never reset by time.
      if (periodControl != null)
      {
        // The control calls ResetValue with its chosen reset time once its expire date has passed.
        periodControl.CheckExpired(ResetValue);
      }
    }

    protected virtual IList<Service> GetActiveMaxValueServices()
    {
      return GetNotDeletedEntities(EntitiesManager.GetAllByIdsOrdered<Service>(maxValueServices));
    }

    protected virtual IList<Service> GetActiveMinValueServices()
    {
      return GetNotDeletedEntities(EntitiesManager.GetAllByIdsOrdered<Service>(minValueServices));
    }

    protected virtual void RegisterAdditionalServices(decimal? value, IList<Service> services)
    {
      // Comparing a null decimal? with 0 gives false, so a counter without that limit never
      // registers services.
      if (value == 0)
      {
        ServiceRequestContext.Instance.RegisterAdditionalServices(services);
      }
    }

    /// <summary>
    /// The counter's own validators always run first, then any extra validators passed in. The
    /// first exception stops the rest.
    /// </summary>
    protected virtual void ValidateAfter(IEnumerable<AbstractValidator> additionalValidators, decimal oldValue)
    {
      // HACK: вызывает внутренний метод валидации, проверяющий счетчик, а не внешний.
      ValidateAfter(oldValue, counterValue);

      if (additionalValidators != null)
      {
        // NOTE: вызывает переопределенный метод, проверяющий внешние валидаторы.
        ValidateAfter(oldValue, counterValue, additionalValidators);
      }
    }

    /// <summary>
    /// As in ValidateAfter, the counter's own validators run before the additional ones. Every one
    /// of them gets the value from before the change.
    /// </summary>
    protected virtual void ValidateBefore(IEnumerable<AbstractValidator> additionalValidators)
    {
      // HACK: вызывает внутренний метод валидации, проверяющий счетчик, а не внешний.
      ValidateBefore(counterValue);

      if (additionalValidators != null)
      {
        // NOTE: вызывает переопределенный метод, проверяющий внешние валидаторы.
        ValidateBefore(counterValue, additionalValidators);
      }
    }

    /// <summary>
    /// Example: max 100 and value 120 become 100, and min 0 and value -5 become 0. A missing limit
    /// leaves that side unclamped.
    /// </summary>
    protected virtual void NormalizeCurentValue()
    {
      var maxLimit = GetMaxLimit();
      if (maxLimit.HasValue && counterValue > maxLimit)
      {
        counterValue = (maxLimit ?? 0);
      }

      var minLimit = GetMinLimit();
      if (minLimit.HasValue && counterValue < minLimit)
      {
        counterValue = (minLimit ?? 0);
      }
    }

    /// <summary>
    /// Raises one event for each bound that is crossed, with true for the maximum and false for the
    /// minimum. The request context must already hold a CurrentService, because its Name is read.
    /// </summary>
    protected virtual void CheckLimitViolation()
    {
      var maxLimit = GetMaxLimit();
      var minLimit = GetMinLimit();
      var serviceRequestContext = ServiceRequestContext.Instance;

      if (maxLimit.HasValue && maxLimit.Value < counterValue)
      {
        EntitiesManager.EventsProcessor.FireOutOfLimit(
          serviceRequestContext.CurrentService.Name,
          serviceRequestContext.CurrentSource,
          serviceRequestContext.CurrentDestination,
          Code,
          counterValue,
          maxLimit.Value,
          true);
      }

      if (minLimit.HasValue && minLimit.Value > counterValue)
      {
        EntitiesManager.EventsProcessor.FireOutOfLimit(
          serviceRequestContext.CurrentService.Name,
          serviceRequestContext.CurrentSource,
          serviceRequestContext.CurrentDestination,
          Code,
          counterValue,
          minLimit.Value,
          false);
      }
    }

    /// <summary>
    /// Counts when no reset has happened yet, for online requests, and when there is no external
    /// request to date the work. Otherwise it compares that request's ProcessingTime with the
    /// reset.
    /// </summary>
    protected virtual bool ShouldCount()
    {
      var serviceRequestContext = ServiceRequestContext.Instance;

      if (!LastResetTime.HasValue ||
        serviceRequestContext == null ||
        serviceRequestContext.ServiceRequestType == ServiceRequestType.Online ||
        serviceRequestContext.ExternalServiceRequest == null)
      {
        return true;
      }

      // A processing time exactly equal to the reset time still counts.
      return serviceRequestContext.ExternalServiceRequest.ProcessingTime >= LastResetTime.Value;
    }

    protected virtual bool ShouldValidate()
    {
      var serviceRequestContext = ServiceRequestContext.Instance;
      // Validation is off for offline requests and in info mode. Any other request type is
      // validated.
      return (serviceRequestContext == null || serviceRequestContext.ServiceRequestType != ServiceRequestType.Offline) && !infoMode;
    }

    private void ValidateBefore(decimal value)
    {
      ValidateBefore(value, GetActiveValidators());
    }

    private void ValidateBefore(decimal value, IEnumerable<AbstractValidator> validatorsToCheck)
    {
      foreach (var validator in validatorsToCheck)
      {
        // A validator rejects the change by throwing. Exceptions here pass through without the
        // message and parameter changes made in ValidateAfter.
        validator.ValidateBefore(this, value);
      }
    }

    private void ValidateAfter(decimal oldValue, decimal newValue)
    {
      ValidateAfter(oldValue, newValue, GetActiveValidators());
    }

    private void ValidateAfter(
      decimal oldValue, 
      decimal newValue,
      IEnumerable<AbstractValidator> validatorsToCheck)
    {
      foreach (var validator in validatorsToCheck)
      {
        try
        {
          validator.ValidateAfter(this, oldValue, newValue);
        }
        catch (ValidatorException e)
        {
          // A custom message for the error code replaces a missing message or is appended to an
          // existing one.
          var customMessage = customMessages.ContainsKey(e.ErrorCode) ? customMessages[e.ErrorCode] : null;

          if (customMessage != null)
          {
            if (e.CustomMessage == null)
            {
              e.CustomMessage = customMessage;
            }
            else
            {
              e.CustomMessage += customMessage;
            }
          }

          // Makes sure a dictionary exists before the counter's own values are merged into it.
          if (e.CustomMessageParameters == null)
          {
            e.CustomMessageParameters = new Dictionary<string, string>();
          }

          var counterValues = NotificationUtil.GetCounterValues(this);

          e.CustomMessageParameters = NotificationUtil.GetMerged(e.CustomMessageParameters, counterValues);

          // ExpectedValue holds the new value and CurrentValue the old one, both formatted by this
          // counter's Format.
          e.CustomMessageParameters.Add("ExpectedValue", Format(newValue));
          e.CustomMessageParameters.Add("CurrentValue", Format(oldValue));

          // Rethrows the same exception object, now carrying the added message and parameters, and
          // keeps its original stack trace.
          throw;
        }
      }
    }

    /// <summary>
    /// Copies the simple fields and gives the destination its own clones of the period control and
    /// the validators, plus a new dictionary with the same custom messages. A null source
    /// collection stays null on the destination.
    /// </summary>
    public virtual void Fill(AbstractCounter destination)
    {
      SimpleFieldsFill(destination);

      destination.periodControl = periodControl == null ? null : periodControl.Clone();
      var newCollection = validators == null ? null : new List<AbstractValidator>();
      if (newCollection != null)
      {
        foreach (var validator in validators)
        {
          newCollection.Add(validator.Clone());
        }
      }
      destination.validators = newCollection;
      if (customMessages == null)
      {
        destination.customMessages = null;
      }
      else
      {
        destination.customMessages = new Dictionary<ErrorCode, string>();
        foreach (var msg in customMessages)
        {
          destination.customMessages.Add(msg.Key, msg.Value);
        }
      }
    }

    public override void Update(IUpdatable template)
    {
      base.Update(template);
      var counterTemplate = this.ValidateClass(template);

      // Значение счетчика не трогаем, так как записи приходят 
      // из обменного модуля и при их добавлении/обновлении актера 
      // в базе может уже быть сохраненное значение счетчика.
      var skipValue = EntitiesUpdateContext.Instance.EntitiesUpdateType == EntitiesUpdateType.EntitiesImport 
        && Id != Guid.Empty;
      // When the entity-update context is an import and this counter already has an Id, the stored
      // value is kept. A new counter still takes the template's value.
      counterTemplate.SimpleFieldsFill(this, skipValue);
      periodControl = EntitiesManager.GetUpdatedEntityWithRemove(periodControl, counterTemplate.periodControl);
      if (validators == null)
      {
        validators = new List<AbstractValidator>();
      }
      EntitiesManager.UpdateListWithRemoveFromDb(validators, counterTemplate.validators);
      // Takes the template's dictionary instance, not a copy.
      customMessages = counterTemplate.customMessages;
    }


    /// <summary>
    /// Name carries the counter's code. DefaultValue is formatted by this counter's Format, as a
    /// sum or as an integer.
    /// </summary>
    public virtual IDictionary<string, string> GetValuesDictionary()
    {
      IDictionary<string, string> values = new Dictionary<string, string>
      {
        {"Name", code},
        {"DefaultValue", Format(defaultValue)}
      };

      return values;
    }

    /// <summary>
    /// The format argument is ignored and the default dictionary is returned.
    /// </summary>
    public virtual IDictionary<string, string> GetValuesDictionary(string format)
    {
      return GetValuesDictionary();
    }

    /// <summary>
    /// The hash depends only on Id. A counter whose Id changes after it is placed in a hash-based
    /// collection can no longer be found there.
    /// </summary>
    public override int GetHashCode()
    {
      return Id.GetHashCode();
    }

    private void SimpleFieldsFill(AbstractCounter destination)
    {
      SimpleFieldsFill(destination, false);
    }

    /// <summary>
    /// The simple fields are the value (unless skipped), the code, the default value, copies of the
    /// three lists, the counter type and the info mode. A null filterItems list stays null, but
    /// null min and max service lists become empty lists.
    /// </summary>
    private void SimpleFieldsFill(AbstractCounter destination, bool skipValue)
    {
      if (!skipValue)
      {
        destination.counterValue = counterValue;
      }

      destination.code = code;
      destination.defaultValue = defaultValue;
      destination.filterItems = filterItems == null ? null : new List<string>(filterItems);
      destination.minValueServices = minValueServices == null ? new List<Guid>() : new List<Guid>(minValueServices);
      destination.maxValueServices = maxValueServices == null ? new List<Guid>() : new List<Guid>(maxValueServices);
      // The counter type is resolved through EntitiesManager.GetSavedEntity, not copied from the
      // source.
      destination.CounterType = EntitiesManager.GetSavedEntity(CounterType);
      destination.InfoMode = infoMode;
    }
  }
}
