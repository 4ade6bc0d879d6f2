/*
 * Defines a fixed set of event kinds, each with a code, display name and severity. Every kind
 * registers itself by code during type initialization, so it can be looked up or listed.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.Events {
    public sealed class EventType {
        /// <summary>
        /// Must stay declared above the instances. Static initializers run in text order, and each
        /// constructor adds to this dictionary, which would otherwise still be null.
        /// </summary>
        private static readonly Dictionary<string, EventType> allEventTypes = new Dictionary<string, EventType>();

        public static readonly EventType CARD_AUTHORIZATION = new EventType("CARD_AUTHORIZATION", "Авторизация карты");

        public static readonly EventType CONNECTION_ERROR = new EventType("CONNECTION_ERROR", "Связь потеряна", EventSeverity.Critical);

        public static readonly EventType CONNECTION_RECOVERY = new EventType("CONNECTION_RECOVERY", "Связь восстановлена");

        public static readonly EventType LIMITS_VIOLATION = new EventType("LIMITS_VIOLATION", "Нарушение лимитов", EventSeverity.High);

        public static readonly EventType OFFLINE_PROCESSING_ERROR = new EventType("OFFLINE_PROCESSING_ERROR", "Неудачное проведение на главном сервере", EventSeverity.Critical);

        public static readonly EventType NOMENCLATURE_IMPORT_ERROR = new EventType("NOMENCLATURE_IMPORT_ERROR", "Неудачная выгрузка номенклатуры", EventSeverity.Critical);

        private readonly string name;

        private readonly EventSeverity severity;

        private readonly string code;

        /// <summary>
        /// Severity defaults to Medium.
        /// </summary>
        private EventType(string code, string name) : this(code, name, EventSeverity.Medium) {
        }

        private EventType(string code, string name, EventSeverity severity) {
            this.code = code;
            this.name = name;
            this.severity = severity;
            // A second event type with the same code would make Add throw during type
            // initialization.
            allEventTypes.Add(code, this);
        }

        public string Code {
            get { return code; }
        }

        public string Name {
            get { return name; }
        }

        public EventSeverity Severity {
            get { return severity; }
        }

        public static EventType GetByCode(string code) {
            // An unknown code gives null; a null code makes ContainsKey throw.
            return allEventTypes.ContainsKey(code) ? allEventTypes[code] : null;
        }

        public static IList<EventType> GetAll() {
	        // Returns a new list, so callers can change it without touching the registry.
	        return new List<EventType>(allEventTypes.Values);
	    }
    }
}
