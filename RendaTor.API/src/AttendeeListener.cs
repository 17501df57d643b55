using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RendaTor.API
{
    /// <summary>
    /// Keeps the attendees of the running meeting from the socket's join and leave events.
    /// </summary>
    public static class AttendeeListener
    {
        /// <summary>
        /// Replaced as a whole on each change, so readers on other threads see a complete list.
        /// </summary>
        public static List<JToken> Attendees { get; private set; } = new List<JToken>();

        public static void Start()
        {
            SharingEngine.Socket?.On(SocketEvents.AttendeeJoin, (object attendee) =>
                Attendees = Without(attendee).Append(JToken.FromObject(attendee)).ToList());
            SharingEngine.Socket?.On(SocketEvents.AttendeeLeave, (object attendee) =>
                Attendees = Without(attendee).ToList());
        }

        public static void UpdateAttendees()
        {
            SharingEngine.Socket?.Emit(SocketEvents.GetAttendees, (object result) =>
            {
                if (result is JArray attendees)
                    Attendees = attendees.ToList();
            });
        }

        public static void Stop()
        {
            Attendees = new List<JToken>();
        }

        private static IEnumerable<JToken> Without(object attendee)
        {
            var id = (string)JToken.FromObject(attendee)["id"];
            return Attendees.Where(a => (string)a["id"] != id);
        }
    }
}
