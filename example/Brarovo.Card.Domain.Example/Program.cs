/*
 * Runs a scripted day at a bonus-card counter against the database. It builds a bonus account type
 * with one balance counter, a card group, an inactive card, a cafe and five single-strategy
 * services, and saves them in one RunTransacted call. It then runs activation, a purchase, two
 * payments, cancelling the last abortable operation, blocking and unblocking. Each step reloads
 * entities by Id through Get and runs inside Use, whose Try wrapper prints validator and business
 * refusals so the script keeps going. Every helper reads the static manager, so Main must start it
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Domain.BO;
using Brarovo.Card.Domain.BO.Events;
using Brarovo.Card.Domain.DAL;
using Brarovo.Card.Domain.Exceptions;

namespace Brarovo.Card.Domain.Example
{
    /// <summary>
    /// День кассира и администратора: карта, бонусы, отмена, блокировка, события
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Set once by DbEntitiesManager.Start at the top of Main and read by Get, Use and the
        /// event listing, so it must be set before any helper runs.
        /// </summary>
        private static DbEntitiesManager manager;

        public static void Main()
        {
            manager = DbEntitiesManager.Start(SessionManager.DefaultConnectionString, ServerType.MainServer);
            Console.WriteLine("Сервер: {0} ({1})", manager.InstanceName, manager.InstanceId);

            // Time of day as HHmmss keeps names, the card number and external ids distinct between
            // runs, e.g. a run at 14:05:09 gives "140509".
            var suffix = DateTime.Now.ToString("HHmmss");
            var bonuses = new AccountType("Бонусы " + suffix, ActivityStatus.Active);
            var balance = new AccountCounter("Баланс", new[] { "BonusTransferStrategy", "TransferStrategy" }, 0);
            balance.Validators.Add(new LimitsValidator(null, 0));
            // The message is keyed by BELOW_MINIMUM_LIMIT and carries ${CurrentValue} and
            // ${ExpectedValue} placeholders, which Try later passes to
            // NotificationUtil.FillMessage together with the exception's parameters.
            balance.CustomMessages[ErrorCode.BELOW_MINIMUM_LIMIT] = "Недостаточно бонусов: на карте ${CurrentValue}, после оплаты было бы ${ExpectedValue}";
            bonuses.Template.Counters.Add(balance);
            var guests = new AccessorGroup { Name = "Гости " + suffix };
            guests.Template.AddAccount(new Account(bonuses, bonuses.Name));
            bonuses.FillFromTemplate(guests.Template.Accounts[0]);
            // The card starts Inactive with a one-year lifetime; the activation call is made
            // first, and the line after it prints the resulting Activity and DeactivationDate.
            var card = new CardAccessor { Number = suffix, ExternalId = "card-" + suffix, Group = guests, Activity = ActivityStatus.Inactive, TimeToLive = 1, TimeToLiveIntervalType = IntervalType.Year };
            card.AddAccountsFromTemplate(guests.Template);
            var cafe = new Organization("Кафе " + suffix, "cafe-" + suffix);
            cafe.AddAccount(bonuses);
            // Seeds the first counter of the cafe's active bonuses account with 10000 before
            // anything is saved.
            cafe.GetActiveAccount(bonuses).Counters[0].CounterValue = 10000;

            // Only purchase and payment get a response template: purchase treats the card as
            // destination and payment treats it as source, which matches the argument order used
            // in the Use calls below.
            var activation = Service("Активация", new ActivateStrategy(), cafe, guests, bonuses, null);
            var purchase = Service("Покупка", new BonusTransferStrategy { Percent = 5 }, cafe, guests, bonuses, CardBalance(false));
            var payment = Service("Оплата бонусами", new TransferStrategy(), cafe, guests, bonuses, CardBalance(true));
            var block = Service("Блокировка", new BlockStrategy(), cafe, guests, bonuses, null);
            var unblock = Service("Разблокировка", new UnBlockStrategy(), cafe, guests, bonuses, null);
            // Saved in dependency order: the account type before the group whose template holds
            // its account, the group before the card that points to it, and all of them before the
            // services whose strategies reference the cafe, group and type.
            manager.RunTransacted(() =>
            {
                bonuses.SaveOrUpdate();
                guests.SaveOrUpdate();
                cafe.SaveOrUpdate();
                card.SaveOrUpdate();
                foreach (var service in new[] { activation, purchase, payment, block, unblock })
                {
                    service.SaveOrUpdate();
                }
            });

            // Use takes source then destination: activation, payment, block and unblock pass the
            // card first, while purchase passes the cafe first so the card is the receiving side.
            Use(activation, card.Id, cafe.Id, 0);
            Console.WriteLine("Карта {0}: {1}, действует до {2:d}", card.Number, Get<CardAccessor>(card.Id).Activity, Get<CardAccessor>(card.Id).DeactivationDate);
            // Fires an authorization-success event for the freshly loaded cafe and card; it
            // appears later in the event listing filtered by card Id.
            manager.RunTransacted(() => manager.EventsProcessor.FireAuthorizationSuccess(Get<Organization>(cafe.Id), Get<CardAccessor>(card.Id)));
            Use(purchase, cafe.Id, card.Id, 1000);
            Use(payment, card.Id, cafe.Id, 30);
            // A second payment, for 100, follows the one for 30; a ValidatorException or
            // BusinessProcessException thrown here is printed by Try instead of a response.
            Use(payment, card.Id, cafe.Id, 100);

            manager.RunTransacted(() =>
            {
                // Picks the newest Processed, abortable request in which the card is source or
                // destination (Time, then OrderIndex, descending) and aborts it.
                var last = manager.Repositories.ServiceRequest.GetLastActiveAbortableByAccessor(Get<CardAccessor>(card.Id));
                last.Abort();
                Console.WriteLine("Отменена операция {0}", last);
            });
            // The card is reloaded after the abort, so the printed counter value is the one stored
            // after the abort.
            Console.WriteLine("Баланс после отмены: {0}", Get<CardAccessor>(card.Id).GetActiveAccount(bonuses).Counters[0].CounterValue);

            Use(block, card.Id, cafe.Id, 0);
            // The payment is attempted between the block and the unblock calls; any refusal is
            // printed by Try.
            Use(payment, card.Id, cafe.Id, 10);
            Use(unblock, card.Id, cafe.Id, 0);

            manager.RunTransacted(() =>
            {
                // Loads every Event and filters by card Id in memory, so the cost grows with the
                // whole event table.
                foreach (var e in manager.GetAll<Event>().Where(e => e.Card == card.Id))
                {
                    Console.WriteLine("Событие: {0} - {1}", EventType.GetByCode(e.EventTypeCode).Name, e.Comment);
                }
            });
            // Deleting an account type that the cafe, card, group and services still reference is
            // wrapped in Try, so if MarkDeleted throws one of the caught exception types, the
            // reason is printed.
            Try(() => manager.RunTransacted(() => Get<AccountType>(bonuses.Id).MarkDeleted(true)));
        }

        private static Service Service(string name, Strategy strategy, Organization cafe, AccessorGroup guests, AccountType bonuses, CustomResponseTemplate response)
        {
            // The cafe and the guest group go on both the source and destination side, each mapped
            // to the bonuses type; the repositories later query these maps by key (indices) for
            // organizations and groups and by value (elements) for account types.
            strategy.SourceOrganizations[cafe] = bonuses;
            strategy.DestinationOrganizations[cafe] = bonuses;
            strategy.SourceAccessorGroups[guests] = bonuses;
            strategy.DestinationAccessorGroups[guests] = bonuses;
            strategy.Response = response;
            var service = new Service(name);
            service.AddStrategy(strategy);
            return service;
        }

        /// <summary>
        /// Шаблон ответа: баланс карты после действия (карта - источник или получатель)
        /// </summary>
        private static CustomResponseTemplate CardBalance(bool cardIsSource)
        {
            var item = new CustomResponseTemplateItem { CounterCode = "Баланс", RetrieverType = ValueRetrieverType.SELF_VALUE, Position = 1 };
            // Only the card's side is enabled: payment passes true because the card pays, and
            // purchase passes false because the card receives.
            item.EnableSource = cardIsSource;
            item.EnableDestination = !cardIsSource;
            item.SourceName = item.DestinationName = "Бонусы на карте";
            return new CustomResponseTemplate(true) { ResponseItems = new List<CustomResponseTemplateItem> { item } };
        }

        /// <summary>
        /// Loads by Id in its own RunTransacted and returns the entity for use after that call;
        /// Main and Use also call it from inside other RunTransacted delegates.
        /// </summary>
        private static T Get<T>(Guid id) where T : class, BO.DB.IEntity
        {
            T entity = null;
            manager.RunTransacted(() => { entity = manager.GetById<T>(id); });
            return entity;
        }

        private static void Use(Service service, Guid sourceId, Guid destinationId, decimal value)
        {
            Try(() => manager.RunTransacted(() =>
            {
                // The service is reloaded by Id instead of reusing the instance built in Main, and
                // each call passes a fresh Guid as the last argument.
                var response = manager.GetById<Service>(service.Id).UseService(Get<Accountable>(sourceId), Get<Accountable>(destinationId), value, Guid.NewGuid());
                // Prints the requested value and the response OperationSum, then each response
                // block as ", name: value", e.g. the "Бонусы на карте" item from CardBalance.
                Console.WriteLine("{0} на {1}: сумма по карте {2}{3}", service.Name, value, response.OperationSum,
                    string.Concat(response.Blocks.Select(b => string.Format(", {0}: {1}", b.Name, b.Value))));
            }));
        }

        /// <summary>
        /// Only ValidatorException and BusinessProcessException are caught; any other exception
        /// leaves Main.
        /// </summary>
        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (ValidatorException e)
            {
                Console.WriteLine("Отказ: {0}", NotificationUtil.FillMessage(e.CustomMessage, e.CustomMessageParameters));
            }
            catch (BusinessProcessException e)
            {
                // UserMessage is preferred and falls back to Message, trimmed of surrounding
                // whitespace.
                Console.WriteLine("Отказ: {0}", (e.UserMessage ?? e.Message).Trim());
            }
        }
    }
}
