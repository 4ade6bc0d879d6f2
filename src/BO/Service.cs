/*
 * Runs an ordered list of strategies between two participants and returns a response made of value
 * blocks. UseService validates both sides, stamps a time on the shared ServiceRequestContext and
 * snapshots counter values. It then tries each active strategy in the given direction and, failing
 * that, reversed, adding every transaction to one ServiceRequest and reporting it to listeners.
 * Response blocks come from response templates, per strategy and once for the whole service, with
 * the snapshots as starting values. Everything is saved after the last strategy runs. Update
 * merges another instance while keeping existing system strategies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>
    /// Класс услуги
    /// </summary>
    public class Service : BaseRevisionEntity, IServiceEventsObservable, IExternal
    {
        private string name;
        /// <summary>
        /// Order matters here: UseService runs the strategies in list order, and their response
        /// blocks are gathered in that order before the final sort.
        /// </summary>
        private IList<Strategy> strategies = new List<Strategy>();
        private IList<string> externalMapping = new List<string>();
        private CustomResponseTemplate response;
        private bool isSystem = false;

        /// <summary>
        /// Создание новой услуги
        /// </summary>
        public Service()
        {
        }

        /// <summary>
        /// Создание новой услуги
        /// </summary>
        /// <param name="name">Название услуги</param>
        public Service(string name)
            : this()
        {
            this.name = name;
        }

        /// <summary>
        /// Слушатели событий услуги
        /// </summary>
        public virtual IList<IServiceListener> Listeners { protected get; set; }

        /// <summary>
        /// Название услуги
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Внешний идентификатор
        /// </summary>
        public virtual string ExternalId { get; set; }

        /// <summary>
        /// Последовательность действий, выполняемых при вызове услуги
        /// </summary>
        public virtual IList<Strategy> Strategies
        {
            get { return strategies; }
            set { strategies = value; }
        }

        /// <summary>
        /// Внешний маппинг
        /// </summary>
        public virtual IList<string> ExternalMapping
        {
            get { return externalMapping; }
            set { externalMapping = value; }
        }

        /// <summary>
        /// Шаблон ответа, возвращаемый после выполнения услуги
        /// </summary>
        public virtual CustomResponseTemplate Response
        {
            get { return response; }
            set { response = value; }
        }

        /// <summary>
        /// Возвращает, является ли услуга финансовой - хотя бы одно действие является финансовым
        /// </summary>
        /// <returns>Является ли услуга финансовой</returns>
        public virtual bool IsFinancial()
        {
            // The result is true when at least one non-deleted strategy is financial; a service
            // with no active strategies is not financial.
            return CheckStrategiesFlag(str => str.IsFinancial);
        }

        /// <summary>
        /// Возвращает, является ли услуга возвратной - хотя бы одно действие является возвратным
        /// </summary>
        /// <returns>Является ли услуга возвратной</returns>
        public virtual bool IsAbortable()
        {
            return CheckStrategiesFlag(str => str.IsAbortable);
        }

        /// <summary>
        /// Only the strategies returned by GetActiveStrategies are checked. A null or empty list
        /// gives false, and the loop stops at the first strategy the predicate accepts.
        /// </summary>
        protected virtual bool CheckStrategiesFlag(Func<Strategy, bool> func)
        {
            var activeStrategies = GetActiveStrategies();
            if (activeStrategies == null || activeStrategies.Count == 0)
                return false;
            foreach (var strategy in activeStrategies)
                if (func(strategy))
                    return true; // хоть одна стратегия подходит - услуга подходит
            return false;
        }

        /// <summary>
        /// Создана ли услуга автоматически системой
        /// </summary>
        public virtual bool IsSystem
        {
            get { return isSystem; }
            set { isSystem = value; }
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var service = obj as Service;
            if (service == null)
                return false;
            return Id.Equals(service.Id);
        }

        public override string ToString()
        {
            return Name ?? "";
        }

        /// <summary>
        /// Получает строчный Id из существующего Id объекта Service
        /// </summary>
        /// <returns>Строчный Id из существующего Id объекта Service</returns>
        public virtual string GetStringUpperId()
        {
            return Id.ToString().ToUpper();
        }

        /// <summary>
        /// Возвращает неудаленный шаблон ответа
        /// </summary>
        /// <returns>Неудаленный шаблон ответа</returns>
        public virtual CustomResponseTemplate GetActiveResponse()
        {
            return GetNotDeletedEntity(response);
        }

        /// <summary>
        /// Добавляет действие в конец последовательности действий
        /// </summary>
        /// <param name="strategy">Добавляемое действие</param>
        /// <exception cref="ArgumentNullException">Если strategy == null</exception>
        public virtual void AddStrategy(Strategy strategy)
        {
            if (strategy == null)
                throw new ArgumentNullException("strategy");
            // The Strategies setter can assign null, so the list is recreated before adding.
            if (strategies == null)
                strategies = new List<Strategy>();
            strategies.Add(strategy);
        }

        /// <summary>
        /// Возвращает действия, выполняемые при вызове услуги и не помеченные удаленными
        /// </summary>
        /// <returns>Действия, выполняемые при вызове услуги и не помеченные удаленными</returns>
        public virtual IList<Strategy> GetActiveStrategies()
        {
            return GetNotDeletedEntities(strategies);
        }

        /// <summary>
        /// Производит выполнения услуги
        /// </summary>
        /// <remarks>Происходит последовательное выполнение действий.</remarks>
        /// <param name="source">Посылатель</param>
        /// <param name="destination">Получатель</param>
        /// <param name="value">Величина, с которой работает услуга (сумма денег, количество баллов и т.д.)</param>
        /// <param name="requestId">Уникальный идентификатор запроса использования услуги</param>
        /// <returns>Ответ на выполнение услуги</returns>
        /// <exception cref="ArgumentNullException">Если source == null или destination == null</exception>
        /// <exception cref="BusinessProcessException">Если нет действия, подходящего для выполнения
        /// операции по переданным параметрам (напр. обеспечить начисление денег с карточки на карточку)</exception>
        public virtual ServiceResponse UseService(Accountable source, Accountable destination,
            decimal value, Guid requestId)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (destination == null)
                throw new ArgumentNullException("destination");
            ValidateCounteragent(source);
            ValidateCounteragent(destination);

            var suitableStrategyFound = false;
            var context = ServiceRequestContext.Instance;
            // Offline requests take the processing time carried by the external request, and all
            // others take the current clock. This single timestamp is then used for the response
            // and the request.
            context.ServiceTime = context.ServiceRequestType == ServiceRequestType.Offline
                ? context.ExternalServiceRequest.ProcessingTime : DateTime.Now;
            var result = new ServiceResponse(context.ServiceTime);
            // One ServiceRequest collects the transactions of every strategy in this call and is
            // saved once at the end.
            var request = new ServiceRequest(this, result, context.ServiceTime, value, source, destination, requestId)
            {
                IsAutomatic = context.IsAutomatic
            };
            // The current service, the participants and the request are put on the shared context
            // before any listener or strategy is called.
            InitContext(source, destination, context, request);
            // Counter values are captured before any strategy runs, so the service-level response
            // starts from the state at the beginning of the call. Both snapshots use the service's
            // own response template.
            IDictionary<string, decimal> originalSourceValues = GetCurrentValues(source, GetActiveResponse());
            IDictionary<string, decimal> originalDestValues = GetCurrentValues(destination, GetActiveResponse());
            FireBeforeServiceExecuted(source, destination);
            // Each active strategy gets its own try, first with source and destination as given
            // and then swapped. A strategy that accepts neither order is skipped without error.
            foreach (var currentStrategy in GetActiveStrategies())
            {
                ICollection<ServiceResponseBlock> responses = null;
                ServiceRequestTransaction transaction = null;
                if (currentStrategy.IsAcceptableSource(source) && currentStrategy.IsAcceptableDestination(destination))
                {
                    // Per-account snapshots are taken just before this strategy executes, so they
                    // already include changes made by earlier strategies in the loop.
                    var originalAccountValues = GetCurrentAccountsValues(source, currentStrategy.Response);
                    var destAccountValues = GetCurrentAccountsValues(destination, currentStrategy.Response);
                    FireBeforeStrategyExecuted(currentStrategy, source, destination);
                    transaction = currentStrategy.Execute(source, destination, value);
                    if (transaction != null)
                    {
                        FireTransactionCreated(transaction, source, destination);
                        // The snapshot is picked by the account the transaction actually used,
                        // which can be any active account of the participant.
                        responses = GetResponses(currentStrategy.Response, transaction, originalAccountValues.NullSafeGet(transaction.Source), destAccountValues.NullSafeGet(transaction.Destination));
                    }
                    // A match counts even when Execute returns no transaction, so such a call
                    // still avoids the exception below.
                    suitableStrategyFound = true;
                }
                else if (currentStrategy.IsAcceptableSource(destination) && currentStrategy.IsAcceptableDestination(source))
                {
                    var originalAccountValues = GetCurrentAccountsValues(destination, currentStrategy.Response);
                    var destAccountValues = GetCurrentAccountsValues(source, currentStrategy.Response);
                    FireBeforeStrategyExecuted(currentStrategy, destination, source);
                    transaction = currentStrategy.Execute(destination, source, value);
                    if (transaction != null)
                    {
                        FireTransactionCreated(transaction, destination, source);
                        responses = GetResponses(currentStrategy.Response, transaction, originalAccountValues.NullSafeGet(transaction.Source), destAccountValues.NullSafeGet(transaction.Destination));
                    }
                    suitableStrategyFound = true;
                }
                if (responses != null)
                {
                    foreach (var response in responses)
                        result.AddBlock(response);
                }
                if (transaction != null)
                    request.AddTransaction(transaction);
            }
            // This is raised only when no strategy accepted the pair in either order. By then
            // listeners have already received the before-service event, and nothing has been
            // saved.
            if (!suitableStrategyFound)
            {
                throw new BusinessProcessException("No suitable strategy found.", String.Format(
                    "Указанные источник {0} и получатель {1} не могут быть обработаны в операции {2}.",
                    source.DisplayableName, destination.DisplayableName, Name));
            }
            // Service-level blocks use the snapshots from the start of the call as their initial
            // values, over the whole participants rather than single accounts.
            var serviceResponse = GenerateResponseForService(source, destination, originalSourceValues,
                                                          originalDestValues);
            if (serviceResponse != null)
                foreach (var responseBlock in serviceResponse)
                    result.AddBlock(responseBlock);
            // Saving happens only after all strategies have finished; an exception from any
            // strategy means these calls are never reached.
            request.SaveOrUpdate();
            source.SaveOrUpdate();
            destination.SaveOrUpdate();
            // The sum is set after saving, from the request's total for the single card side, when
            // there is one.
            FillOperationSum(result, source, destination, request);
            result.SortBlocks();
            return result;
        }

        private static void FillOperationSum(ServiceResponse serviceResponse, Accountable source, Accountable destination, ServiceRequest request)
        {
            CardAccessor card = GetCardFor(source, destination);
            if (card != null)
                serviceResponse.OperationSum = request.GetSumFor(card);
        }

        /// <summary>
        /// The card is picked only when exactly one side is a CardAccessor. Card to account gives
        /// the card; card to card or account to account gives null, and then no operation sum is
        /// set.
        /// </summary>
        private static CardAccessor GetCardFor(Accountable source, Accountable destination)
        {
            if (source is CardAccessor && !(destination is CardAccessor))
                return (CardAccessor) source;
            if (destination is CardAccessor && !(source is CardAccessor))
                return (CardAccessor) destination;
            return null;
        }

        protected virtual void InitContext(Accountable source, Accountable destination, ServiceRequestContext context, ServiceRequest request)
        {
            context.CurrentService = this;
            context.CurrentSource = source;
            context.CurrentDestination = destination;
            context.ServiceRequest = request;
        }

        /// <summary>
        /// Offline requests skip the deleted check entirely. Otherwise a deleted participant stops
        /// the operation before any context or listener work happens.
        /// </summary>
        protected void ValidateCounteragent(Accountable counteragent)
        {
            if (ServiceRequestContext.Instance.ServiceRequestType == ServiceRequestType.Offline)
                return; //для оффлайн запросов действует другая идеология
            if (counteragent.IsDeleted)
                throw new BusinessProcessException(
                    "Cannot process operation for deleted participant " + counteragent,
                    "Контрагент " + counteragent + " удален. Невозможно провести операцию."
                );
        }

        /// <summary>
        /// Проверяет, могут ли данные параметры обрабатываться сервисом"
        /// </summary>
        /// <param name="participant1">Первый участник операции</param>
        /// <param name="participant2">Второй участник операции</param>
        /// <returns>Могут ли данные параметры обрабатываться сервисом</returns>
        public virtual bool IsAcceptableParticipants(Accountable participant1, Accountable participant2)
        {
            // Unlike UseService, which needs just one matching strategy, this requires every
            // active strategy to accept the pair in some order. With no active strategies it
            // returns true.
            foreach (Strategy strategy in GetActiveStrategies())
            {
                if (!((strategy.IsAcceptableSource(participant1) && strategy.IsAcceptableDestination(participant2)) ||
                    (strategy.IsAcceptableSource(participant2) && strategy.IsAcceptableDestination(participant1))))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Проверяет, могут ли данные параметры обрабатываться сервисом
        /// </summary>
        /// <param name="group">Группа аккаунтов</param>
        /// <param name="counteragent">Контрагент</param>
        /// <returns>Могут ли данные параметры обрабатываться сервисом</returns>
        public virtual bool IsAcceptableParticipants(AccessorGroup group, Accountable counteragent)
        {
            foreach (Strategy strategy in GetActiveStrategies())
            {
                // A null group map counts as empty, so that side can never match by group.
                var sourceAccGroups = strategy.SourceAccessorGroups ?? new Dictionary<AccessorGroup, AccountType>();
                var destAccGroups = strategy.DestinationAccessorGroups ?? new Dictionary<AccessorGroup, AccountType>();
                // Either the group must be on the strategy's source side with the counteragent as
                // an acceptable destination, or on the destination side with the counteragent as
                // an acceptable source.
                if (!((sourceAccGroups.ContainsKey(group) && strategy.IsAcceptableDestination(counteragent)) ||
                    (strategy.IsAcceptableSource(counteragent) && destAccGroups.ContainsKey(group))))
                    return false;
            }
            return true;
        }

        protected virtual void FireBeforeServiceExecuted(Accountable source, Accountable destination)
        {
            // Without listeners no event is raised, and each listener gets its own new event
            // object; the same holds for the two methods below.
            if (Listeners == null)
                return;
            foreach (IServiceListener listener in Listeners)
                listener.FireBeforeServiceExecuted(new ServiceEvent(this, source, destination));
        }

        protected virtual void FireBeforeStrategyExecuted(Strategy strategy, Accountable source,
            Accountable destination)
        {
            if (Listeners == null)
                return;
            foreach (IServiceListener listener in Listeners)
                listener.FireBeforeStrategyExecuted(new ServiceStrategyEvent(strategy, this, source, destination));
        }

        protected virtual void FireTransactionCreated(ServiceRequestTransaction transaction, Accountable source,
            Accountable destination)
        {
            if (Listeners == null)
                return;
            foreach (IServiceListener listener in Listeners)
                listener.FireTransactionCreated(new ServiceTransactionEvent(this, transaction, source, destination));
        }

        /// <param name="source">Аккаунтебл источник</param>
        /// <param name="destination">Аккаунтебл цель</param>
        /// <param name="sourceValues">Исходные значения, рассчитанные для источника</param>
        /// <param name="destinationValues">Исходные значения, рассчитанные для цели</param>
        /// <returns>Список экземпляров сущностей ServiceResponseBlock</returns>
        protected ICollection<ServiceResponseBlock> GenerateResponseForService(Accountable source,
            Accountable destination, IDictionary<string, decimal> sourceValues, IDictionary<string, decimal> destinationValues)
        {
            // Whole-participant counters are used here, unlike the per-account counters behind
            // strategy responses.
            return GetResponses<AccountableCounter, AccountableCounter>(GetActiveResponse(), source, destination, sourceValues, destinationValues);
        }

        /// <summary>
        /// Builds code-to-value pairs for the template's active items. A null template or item list
        /// gives an empty map, a repeated code is read once, and a code whose counter value is null
        /// is left out. For example, items A, A and B, where B has a null value, give only A.
        /// </summary>
        private static IDictionary<string, decimal> GetCurrentValues<T>(ICountable<T> accountable,
            CustomResponseTemplate template)
            where T : AbstractCounter
        {
            IDictionary<string, decimal> result = new Dictionary<string, decimal>();
            if (template == null)
                return result;
            var items = template.GetActiveItems();
            if (items == null)
                return result;
            foreach (var item in items)
            {
                if (!result.ContainsKey(item.CounterCode))
                {
                    var counterValue = accountable.GetCounterValueByCode(item.CounterCode);
                    if (counterValue != null)
                        result[item.CounterCode] = (decimal) counterValue;
                }
            }
            return result;
        }

        private static IDictionary<Account, IDictionary<string, decimal>> GetCurrentAccountsValues(
            Accountable accountable,
            CustomResponseTemplate template)
        {
            var result = new Dictionary<Account, IDictionary<string, decimal>>();
            // The result is empty when there is no template or the participant has no account
            // list; otherwise each active account gets its own map from GetCurrentValues.
            if (template == null || accountable.Accounts == null)
                return result;
            var items = template.GetActiveItems();
            if (items == null)
                return result;
            foreach (Account account in accountable.GetActiveAccounts())
            {
                result[account] = GetCurrentValues(account, template);
            }
            return result;
        }

        private static ICollection<ServiceResponseBlock> GetResponses(CustomResponseTemplate responseTemplate,
            ServiceRequestTransaction transaction, IDictionary<string, decimal> sourceValues, IDictionary<string, decimal> destinationValues)
        {
            // Strategy responses compare the transaction's own source and destination accounts,
            // not the whole participants.
            return GetResponses<AccountCounter, AccountCounter>(responseTemplate, transaction.Source,
                                                               transaction.Destination, sourceValues, destinationValues);
        }

        private static ICollection<ServiceResponseBlock> GetResponses<FirstCounter, SecondCounter>(
            CustomResponseTemplate responseTemplate, ICountable<FirstCounter> source,
            ICountable<SecondCounter> destination, IDictionary<string, decimal> sourceValues, IDictionary<string, decimal> destinationValues)
            where FirstCounter : AbstractCounter
            where SecondCounter : AbstractCounter
        {
            var result = new List<ServiceResponseBlock>();
            // A disabled or missing template yields an empty list rather than null, and items that
            // produce no blocks are skipped.
            if (responseTemplate != null && responseTemplate.Enable)
            {
                foreach (var templateItem in responseTemplate.GetActiveItems())
                {
                    var serviceResponseBlocks = GetResponsesForItem(templateItem,
                                                                    source,
                                                                    destination, sourceValues, destinationValues);
                    if (serviceResponseBlocks != null)
                        result.AddRange(serviceResponseBlocks);
                }
            }
            return result;
        }

        private static ICollection<ServiceResponseBlock> GetResponsesForItem<FirstCounter, SecondCounter>(
            CustomResponseTemplateItem templateItem, ICountable<FirstCounter> source,
            ICountable<SecondCounter> destination, IDictionary<string, decimal> sourceValues, IDictionary<string, decimal> destinationValues)
            where FirstCounter : AbstractCounter
            where SecondCounter : AbstractCounter
        {
            AbstractCounter sourceCounter = source.GetCounterByCode(templateItem.CounterCode);
            AbstractCounter destCounter = destination.GetCounterByCode(templateItem.CounterCode);
            // Null comes back when neither side has a counter with this code. When only one side
            // has it, the other side simply adds no block.
            if (sourceCounter == null && destCounter == null)
                return null;
            var result = new List<ServiceResponseBlock>();
            // The retriever is looked up for each item, so an unregistered RetrieverType throws
            // here and ends the whole UseService call.
            var valueRetriever = ValueRetrievers.GetInstance().GetValueRetriever(templateItem.RetrieverType);
            // Source and destination blocks are independent, and each uses the snapshot value
            // stored for this counter code as its initial value.
            if (templateItem.EnableSource)
            {
                var fromValue = sourceValues.NullSafeGetStruct(templateItem.CounterCode);
                AddResponseBlock(templateItem, sourceCounter, valueRetriever, result, fromValue, templateItem.SourceName);
            }
            if (templateItem.EnableDestination)
            {
                var toValue = destinationValues.NullSafeGetStruct(templateItem.CounterCode);
                AddResponseBlock(templateItem, destCounter, valueRetriever, result, toValue, templateItem.DestinationName);
            }
            return result;
        }

        private static void AddResponseBlock(CustomResponseTemplateItem templateItem, AbstractCounter counter,
            IValueRetriever valueRetriever, ICollection<ServiceResponseBlock> result,
            decimal? initialValue, string name)
        {
            // The item's comment is attached only when the item enables it.
            var comment = templateItem.EnableComment ? templateItem.Comment : null;
            if (counter != null)
            {
                var value = valueRetriever.GetValue(counter, initialValue);
                // A null value from the retriever means no block is added, so the response shows
                // only values that could be computed.
                if (value != null)
                {
                    result.Add(new ServiceResponseBlock()
                        {
                            Name = name,
                            Position = templateItem.Position,
                            Comment = comment,
                            Value = value.Value
                        });
                }
            }
        }

        /// <summary>
        /// Name, external id and mapping are copied only from a different instance, while
        /// strategies and the response template are merged even when the update comes from this
        /// same instance.
        /// </summary>
        public override void Update(IUpdatable template)
        {
            base.Update(template);
            var serviceTemplate = ValidateClass<Service>(template);
            if (!ReferenceEquals(this, serviceTemplate))
            {
                ExternalId = serviceTemplate.ExternalId;
                ExternalMapping = serviceTemplate.ExternalMapping;
                name = serviceTemplate.name;
            }
            UpdateStrategies(serviceTemplate.strategies);
            response = EntitiesManager.GetUpdatedEntityWithRemove(response, serviceTemplate.response);
        }

        /// <summary>
        /// On import the incoming list is used as it is. Otherwise every active system strategy
        /// must appear in the new list by Id, or DataAccessException is raised. The matching
        /// incoming item is dropped and the existing system instance is appended in its place. For
        /// example, a new list S1, A', S2, where A' shares its Id with system strategy A, becomes
        /// S1, S2, A.
        /// </summary>
        public virtual void UpdateStrategies(IList<Strategy> newStrategies)
        {
            if (strategies == null)
                strategies = new List<Strategy>();

            IList<Strategy> resultStrategies;
            if (EntitiesUpdateContext.Instance.EntitiesUpdateType == EntitiesUpdateType.EntitiesImport)
            {
                //при импорте системные действия добавлять ненадо - это новые услуги созданные не в системе
                resultStrategies = newStrategies;
            }
            else
            {
                // Working on a copy keeps the caller's list unchanged by the remove and add below.
                resultStrategies = new List<Strategy>(newStrategies);
                var systemStrategies = GetActiveStrategies().Where(i => i.IsSystem).ToList();
                foreach (var currentStrategy in systemStrategies)
                {
                    Strategy strategy = currentStrategy;
                    Strategy newStrategy = resultStrategies.FirstOrDefault(i => i.Id.Equals(strategy.Id));
                    if (newStrategy == null)
                        throw new DataAccessException("Cannot delete system strategy", "Невозможно удалить системное действие");
                    // Each system strategy is removed and re-added exactly once, so no strategy
                    // ends up in the list twice.
                    resultStrategies.Remove(newStrategy); //удаляем новый - и добавляем в конец существующий.
                    resultStrategies.Add(strategy); //тут будем уверены, что нет дубликатов действий - т.к. нет двойного удаления
                }
            }
            EntitiesManager.UpdateEntitiesListWithRemove(strategies, resultStrategies, true, true);
        }
    }
}
