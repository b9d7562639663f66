/*
 * Turns a reminder trigger JSON object into the matching ReminderTriggerModel subclass. ReadJson
 * loads the object, reads its Type string and looks that string up in a table of parsers. Each
 * parser builds its subclass from its own fields, then MapBaseProperties fills in the fields that
 * all triggers share.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelraNia.Mobile.Models.RecommendedReminders
{
	public class TriggerJsonConverter : JsonConverter<ReminderTriggerModel>
	{
		public override bool CanRead => true;

		/// <summary>
		/// With CanWrite false, Json.NET serializes triggers in its default way instead of calling
		/// WriteJson.
		/// </summary>
		public override bool CanWrite => false;

		public override ReminderTriggerModel ReadJson(JsonReader reader, Type objectType, ReminderTriggerModel existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var jToken = JToken.ReadFrom(reader);
			// Matched exactly, so "calendar" and "behavior" work, while "Calendar" finds no parser
			// and ends in NotSupportedException.
			var type = jToken["Type"].Value<string>();

			// Check if we can trigger convert based on type
			var isFound = _triggerConverters.TryGetValue(type, out var triggerConvert);
			if(isFound)
			{
				return triggerConvert(jToken);
			}

			// Shouldn't be in this state. Throw exception to fail fast
			throw new NotSupportedException($"{type} is not supported");
		}

		public override void WriteJson(JsonWriter writer, ReminderTriggerModel value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Keys are the subclasses' Type constants, so a new trigger kind needs both a subclass and
		/// an entry here.
		/// </summary>
		private readonly IDictionary<string, Func<JToken, ReminderTriggerModel>> _triggerConverters = new Dictionary<string, Func<JToken, ReminderTriggerModel>>
		{
			{ ReminderTriggerModel.TriggerTypeBehavior, ParseBehaviorTrigger },
			{ ReminderTriggerModel.TriggerTypeCalendar, ParseCalendarTrigger },
		};

		/// <summary>
		/// TriggerDays arrives as a JSON integer and is cast straight to DayOfWeekFlags, with no
		/// check of its bits.
		/// </summary>
		private static ReminderTriggerModel ParseCalendarTrigger(JToken jToken)
		{
			 return MapBaseProperties(new CalendarTriggerModel
			 {
				 Delay = jToken["Delay"].Value<long>(),
				 TriggerDays = (DayOfWeekFlags)jToken["TriggerDays"].Value<int>()
			 }, jToken);
		}

		private static ReminderTriggerModel ParseBehaviorTrigger(JToken jToken)
		{
			return MapBaseProperties(new BehaviorTriggerModel
			{
				Delay = jToken["Delay"].Value<long>(),
				State = (TriggerState) jToken["State"].Value<int>()
			}, jToken);
		}

		private static ReminderTriggerModel MapBaseProperties(ReminderTriggerModel model, JToken jToken)
		{
			model.DateCreated = jToken["DateCreated"].Value<DateTime>();
			// DateUpdated and DateDeleted may be left out of the JSON: a missing key gives null,
			// and so does an explicit JSON null. DateCreated and IsActive are read without this
			// check.
			model.DateUpdated = jToken["DateUpdated"] != null ? jToken["DateUpdated"].Value<DateTime?>() : null;
			model.DateDeleted = jToken["DateDeleted"] != null ? jToken["DateDeleted"].Value<DateTime?>() : null;
			model.IsActive = jToken["IsActive"].Value<bool>();

			return model;
		}
	}
}
