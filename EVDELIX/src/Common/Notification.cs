using System;
using System.Runtime.CompilerServices;

namespace EVDELIX.Common
{
    /// <summary>
    /// Notification class.
    /// </summary>
    internal class Notification
    {
        #region Properties
        /// <summary>
        /// Gets the notification type.
        /// </summary>
        public NotificationType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the notification code.
        /// </summary>
        public NotificationCode Code { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the source (of notification).
        /// </summary>
        public string Source { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this notification is persistent.
        /// </summary>
        public bool Persistent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Notification"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Notification(NotificationType type, string source, string message)
            : this(type, NotificationCode.GeneralError, source, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Notification"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="code">The code.</param>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Notification(NotificationType type, NotificationCode code, string source, string message)
        {
            // Type is fixed per subclass through the base call, so a notification's severity never
            // changes after construction.
            Type = type;
            // The three-argument overload supplies GeneralError here, even for Alert, Information
            // and Warning.
            Code = code;
            Source = source;
            Message = message;
            // Every notification starts non-persistent; Persistent is the only property callers
            // can change afterwards.
            Persistent = false;
        }
        #endregion
    }

    /// <summary>
    /// Alert class.
    /// </summary>
    /// <seealso cref="EVDELIX.Common.Notification" />
    internal class Alert : Notification
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Alert"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Alert(string source, string message)
            : base(NotificationType.Alert, source, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Alert"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Alert(NotificationCode code, string source, string message)
            : base(NotificationType.Alert, code, source, message)
        {
        }
        #endregion
    }

    /// <summary>
    /// Information class.
    /// </summary>
    /// <seealso cref="EVDELIX.Common.Notification" />
    internal class Information : Notification
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Information"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Information(string source, string message)
            : base(NotificationType.Information, source, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Information"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Information(NotificationCode code, string source, string message)
            : base(NotificationType.Information, code, source, message)
        {
        }
        #endregion
    }

    /// <summary>
    /// Warning class.
    /// </summary>
    /// <seealso cref="EVDELIX.Common.Notification" />
    internal class Warning : Notification
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Warning"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Warning(string source, string message)
            : base(NotificationType.Warning, source, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Warning"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Warning(NotificationCode code, string source, string message)
            : base(NotificationType.Warning, code, source, message)
        {
        }
        #endregion
    }

    /// <summary>
    /// Error class.
    /// </summary>
    /// <seealso cref="EVDELIX.Common.Notification" />
    internal class Error : Notification
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Error"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Error(string source, string message)
            : base(NotificationType.Error, source, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Error"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="source">The source.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Error(NotificationCode code, string source, string message)
            : base(NotificationType.Error, code, source, message)
        {
        }
        #endregion
    }
}
