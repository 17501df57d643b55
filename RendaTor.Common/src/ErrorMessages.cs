/*
 * Holds fixed user-facing message texts as string constants: connection, sign-in and email
 * messages at the top level, and form-validation texts in a nested class. Nothing here checks any
 * rule; the texts only describe them.
 */
namespace RendaTor.Common
{
    public static class ErrorMessages
    {
        /// <summary>
        /// As const fields, these values are copied into each referencing assembly at compile time,
        /// so changing a text needs those assemblies rebuilt.
        /// </summary>
        public const string NoInternetConnection = "Internet connection is required to use RendaTor";
        public const string TryingToReconnect = "Connection lost." + "Trying to reconnect...";
        public const string CantReconnect = "Can't reconnect. Meeting has been stopped";
        public const string InvalidCredentials = "Invalid username or password";
        public const string GoogleEmailUsed = "That email is already used - please log in with your RendaTor account";
        public const string SomethingWentWrong = "Something went wrong. Please try again later";
        public const string NoEmailClient = "No email client is associated for this operation";

        /// <summary>
        /// Each group pairs message texts with a short caption constant, for example InvalidEmail
        /// with InvalidEmailCaption.
        /// </summary>
        public static class Validator
        {
            public const string InvalidName = "The name must have at least 3 characters";
            public const string InvalidNameCaption = "Wrong name";

            public const string InvalidEmail = "Incorrect email address";
            public const string InvalidEmailCaption = "Wrong email";

            public const string InvalidPassword = "The password can't contain whitespaces";
            public const string InvalidPasswordLength = "The password must have at least 6 characters";
            public const string InvalidPasswordConfirm = "Password confirmation doesn't match Password";
            public const string InvalidPasswordCaption = "Invalid password";
        }
    }
}
