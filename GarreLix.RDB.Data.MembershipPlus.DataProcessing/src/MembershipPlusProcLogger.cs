/*
 * Logs each entity handed to this processing sink, with one handler per entity type. Each entity's
 * ToString() text goes to log4net at Info level, or to System.Diagnostics.Trace when no logger
 * exists or Info is disabled. Every Process override takes the same path: it checks the shared
 * static logger, splits the entity text on '\n' and strips trailing '\r'. It then emits either one
 * indented multi-line Info message, or a header plus one Trace line per text line. The dependency
 * and delayed-load callbacks it receives are never called, so the output shows only what
 * ToString() returns at that moment.
 */
namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    using System;
    using System.Diagnostics;


    using log4net;


    /// <summary>
    /// Overrides MembershipPlusProcBase's per-entity Process methods with logging. The only state
    /// they share is the static log4net logger, named after this class and used by every instance
    /// and every thread. The two instance string properties play no part in what is logged or where
    /// it goes.
    /// </summary>
    public class MembershipPlusProcLogger 
    :
      MembershipPlusProcBase
    {
    //---------------------------------------------------------    
        private static log4net.ILog log = log4net.LogManager.GetLogger(
          typeof(MembershipPlusProcLogger));

    //---------------------------------------------------------
    public MembershipPlusProcLogger(string targetName)
    {
      // Assigns through the property setter, which keeps the value as given, so a null or empty
      // name is accepted without any check.
      TargetInfo = targetName;
    }

    //---------------------------------------------------------    
        private string targetInfo;

        /// <summary>
        /// Holds the target name given to the constructor. None of the Process methods below put it
        /// into their output.
        /// </summary>
        public string TargetInfo
        {
            // Returns the value last assigned, which is the constructor argument unless a caller
            // has changed it since.
            get { return targetInfo; }
            // Any value, null included, replaces the earlier one with no validation and no
            // notification.
            set { targetInfo = value; }
        }

    //---------------------------------------------------------    
        private string sinkBaseAddress;

        /// <summary>
        /// Starts as null because the constructor never sets it, so callers must assign it before
        /// anything reads it.
        /// </summary>
        public string SinkBaseAddress
        {
            // Returns the stored string unchanged, or null if nothing was ever assigned.
            get { return sinkBaseAddress; }
            // Overwrites the stored address with no format or null check.
            set { sinkBaseAddress = value; }
        }

    //---------------------------------------------------------
      public override void
      Process(Announcement entity, Action<Announcement> GetDependOns, Action<Announcement> LoadDelays)
      {
          // Chooses the output channel on each call: log4net when a logger exists and Info is
          // enabled, otherwise Trace. Checking IsInfoEnabled first also skips building a message
          // that log4net would drop. Both branches call entity.ToString(), so a null entity throws
          // NullReferenceException. On the Trace path the header has already been written when
          // that happens; on the log4net path nothing has.
          if (log == null || !log.IsInfoEnabled)
          {
              // Trace.WriteLine is compiled in only when the TRACE symbol is defined, so in a
              // build without it this branch writes nothing at all.
              Trace.WriteLine("Entity of type <<Announcement>> received:");

              // Splitting on '\n' alone and then trimming '\r' handles both LF and CRLF text. For
              // example, "Id: 7\r\nTitle: Hi" splits into "Id: 7\r" and "Title: Hi", which are
              // written as "Id: 7" and "Title: Hi". Each line is a separate Trace call, so output
              // from other threads can appear between them.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              // The header ends in CRLF so that the first entity line starts on a line of its own.
              var msg = "Entity of type <<Announcement>> received:\r\n";

              // Each line gets an eight-space indent and a CRLF, so the same example becomes the
              // header followed by "        Id: 7" and "        Title: Hi", each ending in CRLF.
              // If ToString() ends with a newline, Split returns a trailing empty element, and the
              // message then ends with a line holding only the indent.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              // A single Info call emits the whole block as one log event, so appenders receive
              // the entity's lines together.
              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(Application_ entity, Action<Application_> GetDependOns)
      {
          // Same channel choice as the Announcement handler. This overload gets only the
          // GetDependOns callback, and it does not call it either.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<Application_>> received:");

              // TrimEnd removes every trailing '\r', so "a\r\r" is written as "a", while a '\r'
              // inside a line without a following '\n' stays in the text.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<Application_>> received:\r\n";

              // The message grows by one concatenation per line, so a three-line entity produces a
              // header plus three indented CRLF lines.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(Communication entity, Action<Communication> GetDependOns, Action<Communication> LoadDelays)
      {
          // Both callbacks are ignored here too; the log shows the Communication exactly as it
          // arrived.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<Communication>> received:");

              // If ToString() returns an empty string, Split yields one empty element, so Trace
              // receives the header followed by one blank line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<Communication>> received:\r\n";

              // In the same empty case the log4net message is the header plus a single line of
              // eight spaces and CRLF.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(CommunicationType entity, Action<CommunicationType> GetDependOns)
      {
          // Checked on every call, so a change to the configured logger level applies from the
          // next CommunicationType onward.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<CommunicationType>> received:");

              // Each element is trimmed before writing, so CRLF text never leaves a stray '\r' at
              // the end of a Trace line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<CommunicationType>> received:\r\n";

              // The indent marks which lines belong to this entity when it shares a log with other
              // events.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(EventCalendar entity, Action<EventCalendar> GetDependOns, Action<EventCalendar> LoadDelays)
      {
          // An EventCalendar with a null reference throws inside ToString() on either path, after
          // the Trace header in the fallback branch.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<EventCalendar>> received:");

              // Text with no newline at all yields one element, so the Trace output is just the
              // header and one line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<EventCalendar>> received:\r\n";

              // For single-line text "Name: Cal", the message is the header followed by "
              // Name: Cal" and CRLF.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(EventCalendarShareCircle entity, Action<EventCalendarShareCircle> GetDependOns)
      {
          // The unused GetDependOns parameter leaves related records unresolved, so only the share
          // circle's own fields appear in the output.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<EventCalendarShareCircle>> received:");

              // A blank line between two entries, as in "A\n\nB", is kept as an empty Trace line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<EventCalendarShareCircle>> received:\r\n";

              // The same "A\n\nB" text gives three indented lines, the middle one holding only the
              // eight-space indent.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(EventType entity, Action<EventType> GetDependOns)
      {
          // If the static logger is null, as when the field was never initialised, this falls back
          // to Trace rather than throwing.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<EventType>> received:");

              // The entity text is produced twice in no branch: ToString() runs once, only inside
              // whichever branch is taken.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<EventType>> received:\r\n";

              // Lines are appended in the order Split returns them, which keeps the entity's own
              // field order.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(MemberCallback entity, Action<MemberCallback> GetDependOns)
      {
          // Same dispatch as above; the callback argument may be null, since it is never
          // dereferenced.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<MemberCallback>> received:");

              // LF-only text "X\nY" writes "X" and "Y" with nothing to trim.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<MemberCallback>> received:\r\n";

              // The same "X\nY" text yields "        X\r\n        Y\r\n" after the header.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(MemberNotification entity, Action<MemberNotification> GetDependOns, Action<MemberNotification> LoadDelays)
      {
          // Neither GetDependOns nor LoadDelays is called, so delayed members of the notification
          // are not loaded before logging.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<MemberNotification>> received:");

              // A final "\r\n" produces a trailing empty element that is written as one empty
              // Trace line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<MemberNotification>> received:\r\n";

              // A trailing "\r\n" in the text likewise adds an indent-only last line to the Info
              // message.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(MemberNotificationType entity, Action<MemberNotificationType> GetDependOns)
      {
          // Logging level is read from the shared logger, so every MemberNotificationType goes to
          // the same channel at any one moment.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<MemberNotificationType>> received:");

              // Trailing spaces inside a line are kept; only '\r' is removed from the end.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<MemberNotificationType>> received:\r\n";

              // The CRLF after each line is added here rather than taken from the source text, so
              // LF-only input also ends up CRLF-terminated.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(NotificationTaskSchedule entity, Action<NotificationTaskSchedule> GetDependOns)
      {
          // If ToString() itself throws, the exception propagates to the caller; nothing here
          // catches it.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<NotificationTaskSchedule>> received:");

              // Each element becomes exactly one Trace.WriteLine call, so N newline characters
              // give N + 1 calls after the header.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<NotificationTaskSchedule>> received:\r\n";

              // With N newline characters the message has N + 1 indented lines under the header.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(Role entity, Action<Role> GetDependOns, Action<Role> LoadDelays)
      {
          // Both callbacks arrive with the Role but are not invoked, so the output is limited to
          // the Role's own text.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<Role>> received:");

              // The header has already been written by the time this loop runs, so a failing
              // ToString() leaves an orphan header in Trace output.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<Role>> received:\r\n";

              // Building the whole text before the Info call means a failing ToString() writes
              // nothing to log4net.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(ShortMessageAttachment entity, Action<ShortMessageAttachment> GetDependOns, Action<ShortMessageAttachment> LoadDelays)
      {
          // Same channel choice for attachments: log4net at Info when enabled, Trace otherwise.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<ShortMessageAttachment>> received:");

              // An attachment whose ToString() is long but has no newlines is written as a single
              // long Trace line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<ShortMessageAttachment>> received:\r\n";

              // The same long single line becomes one indented line in the Info message,
              // unwrapped.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(ShortMessageAudience entity, Action<ShortMessageAudience> GetDependOns)
      {
          // This overload has a single callback, matching a base signature with no LoadDelays; it
          // is ignored like the others.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<ShortMessageAudience>> received:");

              // Trailing '\r' characters are removed per line, so mixed CRLF and LF text is
              // written uniformly.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<ShortMessageAudience>> received:\r\n";

              // The eight-space prefix is fixed and does not depend on the nesting in the entity
              // text.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(ShortMessage entity, Action<ShortMessage> GetDependOns, Action<ShortMessage> LoadDelays)
      {
          // A null logger or disabled Info level sends this ShortMessage to Trace; otherwise it
          // goes to log4net as one event.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<ShortMessage>> received:");

              // Lines go out one call at a time, so in Trace listeners that add a timestamp each
              // line gets its own stamp.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<ShortMessage>> received:\r\n";

              // All lines share the single event created by the Info call below, so they carry one
              // timestamp in log4net output.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(ShortMessageType entity, Action<ShortMessageType> GetDependOns)
      {
          // The type name in the header is fixed text, so a subclass instance passed here is still
          // logged as ShortMessageType.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<ShortMessageType>> received:");

              // An entity text of "\n" yields two empty elements, so two blank lines follow the
              // header.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<ShortMessageType>> received:\r\n";

              // That "\n" case produces two indent-only lines in the message.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(SignalRHostState entity, Action<SignalRHostState> GetDependOns)
      {
          // The host state is logged as received; the GetDependOns callback is not invoked to fill
          // in related data.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<SignalRHostState>> received:");

              // Trace writes to whatever listeners are registered; with none registered, these
              // calls produce no visible output.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<SignalRHostState>> received:\r\n";

              // The same per-line indent and CRLF apply, so the message layout matches the other
              // entity types exactly.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(SignalRMessage entity, Action<SignalRMessage> GetDependOns)
      {
          // Same null and level check as the other handlers; a SignalRMessage is never written to
          // both channels.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<SignalRMessage>> received:");

              // Text lines are trimmed of trailing '\r' before Trace adds its own line ending.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<SignalRMessage>> received:\r\n";

              // Concatenation starts from the header string assigned just above, so the header is
              // always the first line.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserAppMember entity, Action<UserAppMember> GetDependOns, Action<UserAppMember> LoadDelays)
      {
          // Neither callback is used, so a UserAppMember is logged with only the data present on
          // it when it arrives.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserAppMember>> received:");

              // If ToString() returns null, calling Split on it throws NullReferenceException
              // after the header line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserAppMember>> received:\r\n";

              // A null ToString() result throws here as well, before any log4net output.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserAssociation entity, Action<UserAssociation> GetDependOns, Action<UserAssociation> LoadDelays)
      {
          // Dispatch matches every other handler: log4net when Info is enabled, Trace otherwise.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserAssociation>> received:");

              // "Key: v\r" arriving as the last element, with no '\n' after it, is still trimmed
              // to "Key: v".
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserAssociation>> received:\r\n";

              // Each appended line is the trimmed text, so no line of the message ends in
              // "\r\r\n".
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserAssociationType entity, Action<UserAssociationType> GetDependOns)
      {
          // Single-callback overload; the callback is not called, so it may safely be null.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserAssociationType>> received:");

              // Empty elements from consecutive newlines are written as blank Trace lines rather
              // than skipped.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserAssociationType>> received:\r\n";

              // Consecutive newlines likewise give indent-only lines, so blank gaps in the entity
              // text are kept.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserAssocInvitation entity, Action<UserAssocInvitation> GetDependOns, Action<UserAssocInvitation> LoadDelays)
      {
          // Both callbacks are accepted and not called, so the invitation is logged without
          // dependent entities.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserAssocInvitation>> received:");

              // A single-line invitation text produces exactly two Trace lines: the header and
              // that line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserAssocInvitation>> received:\r\n";

              // With two source lines the message holds three CRLF-terminated lines: the header
              // and two indented entries.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserDetail entity, Action<UserDetail> GetDependOns, Action<UserDetail> LoadDelays)
      {
          // Same behaviour for UserDetail; a null entity throws NullReferenceException on either
          // path.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserDetail>> received:");

              // Lines are written in source order with nothing added before them, unlike the
              // indented log4net form.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserDetail>> received:\r\n";

              // The eight spaces separate entity lines from the header, so log readers can tell
              // where each entity's text begins.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserGroupAdminRole entity, Action<UserGroupAdminRole> GetDependOns)
      {
          // Output goes to exactly one channel per call, chosen by the shared logger's state at
          // that moment.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserGroupAdminRole>> received:");

              // Trailing '\r' is trimmed, but leading whitespace in a line is written unchanged
              // after Trace's own formatting.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserGroupAdminRole>> received:\r\n";

              // Leading whitespace from the entity text follows the eight-space indent, so nested
              // text stays nested.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserGroupMember entity, Action<UserGroupMember> GetDependOns)
      {
          // The single callback is ignored, leaving the membership record logged without its
          // related group or user.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserGroupMember>> received:");

              // An entity text with k lines results in k + 1 Trace calls in total, counting the
              // header.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserGroupMember>> received:\r\n";

              // Each loop pass adds the line length plus ten characters: eight spaces and a CRLF.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserGroup entity, Action<UserGroup> GetDependOns, Action<UserGroup> LoadDelays)
      {
          // Both callbacks are passed through unused; the group is logged only from its own
          // ToString().
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserGroup>> received:");

              // CRLF-terminated text "G\r\n" becomes the lines "G" and "" after trimming.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserGroup>> received:\r\n";

              // That "G\r\n" text gives "        G" and then an indent-only line under the header.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserGroupType entity, Action<UserGroupType> GetDependOns)
      {
          // Same dispatch again; because the logger is static, all instances of this class share
          // this check.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserGroupType>> received:");

              // If a line contains only '\r', trimming leaves it empty, so Trace writes a blank
              // line.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserGroupType>> received:\r\n";

              // A line of only '\r' becomes an indent-only entry in the message.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserProfile entity, Action<UserProfile> GetDependOns, Action<UserProfile> LoadDelays)
      {
          // Both GetDependOns and LoadDelays are ignored, so any profile data loaded later does
          // not appear.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserProfile>> received:");

              // Each Trace line is written as soon as it is produced, so partial output stays
              // visible if a listener throws midway.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserProfile>> received:\r\n";

              // The complete message is held in memory until the Info call, sized to the entity
              // text plus ten characters per line.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UserProfileType entity, Action<UserProfileType> GetDependOns)
      {
          // Single-callback overload handled like the rest: the level check first, then one output
          // channel.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UserProfileType>> received:");

              // A text of "T" with no newline writes the header and "T".
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UserProfileType>> received:\r\n";

              // For "T" the message is the header, "        T" and a final CRLF.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(User entity, Action<User> GetDependOns)
      {
          // A User is logged from its ToString() alone; GetDependOns is not called to bring in
          // related records.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<User>> received:");

              // Split and trim run exactly as in the other handlers, so CRLF and LF input give the
              // same Trace lines.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<User>> received:\r\n";

              // The message layout is identical to every other entity type apart from the type
              // name in the header.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UsersInRole entity, Action<UsersInRole> GetDependOns)
      {
          // Same channel choice; with Info disabled, this role link goes to Trace even though a
          // logger exists.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UsersInRole>> received:");

              // Trace receives the header first, then one call per split element in order.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UsersInRole>> received:\r\n";

              // A text of "U\nR" becomes "        U" and "        R" under the header, each ending
              // in CRLF.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              log.Info(msg);
          }
      }
    //---------------------------------------------------------
      public override void
      Process(UsersRoleHistory entity, Action<UsersRoleHistory> GetDependOns)
      {
          // The last handler follows the same pattern; its callback is not called, and a null
          // entity throws NullReferenceException.
          if (log == null || !log.IsInfoEnabled)
          {
              Trace.WriteLine("Entity of type <<UsersRoleHistory>> received:");

              // Trailing '\r' characters are removed from each element before it reaches Trace.
              foreach (var line in entity.ToString().Split('\n'))
                  Trace.WriteLine(line.TrimEnd('\r'));
          }
          else
          {
              var msg = "Entity of type <<UsersRoleHistory>> received:\r\n";

              // Each line is indented by eight spaces and terminated with CRLF, whether the source
              // used LF or CRLF.
              foreach (var line in entity.ToString().Split('\n'))
                  msg += "        " + line.TrimEnd('\r') + "\r\n";

              // One Info event carries the whole role-history text, header included.
              log.Info(msg);
          }
      }
    //---------------------------------------------------------
    }
}
