/*
 * Gathers the string names for socket messages and for tracking events as constants in two static
 * classes. Socket names are snake_case and tracking names are hyphenated.
 */
namespace RendaTor.API
{
    public static class SocketEvents
    {
        /// <summary>
        /// Because these are const, each value is copied into calling code at compile time. A
        /// changed string therefore reaches other assemblies only after they are rebuilt.
        /// </summary>
        public const string Ping = "ping";
        public const string Ready = "ready";
        public const string Init = "init";
        public const string StartStream = "start_stream";
        public const string StopStream = "stop_stream";
        public const string ResizeStream = "resize_stream";
        public const string MeetingFrame = "meeting_frame";
        public const string AttendeeJoin = "attendee_join";
        public const string AttendeeLeave = "attendee_leave";
        public const string AttendeeSync = "attendee_sync";
        public const string AttendeeKnock = "attendee_knock";
        public const string AnswerKnock = "answer_knock";
        public const string GetAttendees = "get_attendees";
        public const string GetLatencies = "get_latencies";
        public const string KickAttendee = "kick_attendee";
        /// <summary>
        /// Overlay strings put the noun first while the SetOverlay and UpdateOverlay identifiers
        /// put the verb first, so the string cannot be inferred from the identifier.
        /// </summary>
        public const string SetOverlay = "overlay_set";
        public const string UpdateOverlay = "overlay_update";
        public const string SetAttendeeObserveMode = "set_attendee_observe_mode";
        public const string FrameConfirm = "frame_confirm";
    }

    public static class TrackingEvents
    {
        /// <summary>
        /// The same compile-time copying applies here.
        /// </summary>
        public const string AppFirstStart = "app-first-start";
        public const string AppStart = "app-start";
        public const string AppClose = "app-close";
        public const string NewUserRegister = "new-user-register";
        public const string UserSignIn = "user-sign-in";
        public const string UserSignOut = "user-sign-out";
        public const string UxInteraction = "ux-interaction";
    }
}
