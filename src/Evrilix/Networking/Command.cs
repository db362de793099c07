/*
 * Turns pipe-separated messages into an action and a list of text parameters, and builds such
 * messages from an action and parameters. Every field is passed through Encoder on its own, both
 * when building and when reading, and the first field is the action's number. The constructor
 * decodes each field, checks the number against Actions, and keeps the remaining fields as
 * parameters only when it matches.
 */
using System;
using System.Collections.Generic;

namespace Evrilix.Networking
{
    public class Command
    {
        public Actions Action;

        public List<string> Parameters = new List<string>();

        public Command(string ServerMessage)
        {
            string[] CommandData = ServerMessage.Split('|');

            for (int i = 0; i < CommandData.Length; i++)
                CommandData[i] = Encoder.Decode(CommandData[i]);

            var actionNumber = -1;

            try
            {
                // If this fails, actionNumber stays -1, which equals Unknown, so the enum check
                // below accepts it: Action becomes Unknown, the rest of the fields are still kept
                // as parameters, and no warning is logged.
                actionNumber = Convert.ToInt32(CommandData[0]);
            }
            catch
            {
            }

            var isValid = false;

            foreach (int value in Enum.GetValues(typeof (Actions)))
                if (value == actionNumber)
                {
                    isValid = true;
                    break;
                }

            if (isValid)
            {
                Action = (Actions) actionNumber;

                for (int i = 1; i < CommandData.Length; i++)
                    Parameters.Add(CommandData[i]);
            }
            else
            {
                // On this branch Parameters stays empty, so callers see Unknown with no
                // parameters.
                Action = Actions.Unknown;

                Log.Add("Unknown command action received: " + actionNumber, Log.Types.Warning);
            }
        }

        public static string Get(Actions Action, string[] Parameters)
        {
            string Command = Encoder.Encode(((int) Action).ToString());

            foreach (string Parameter in Parameters)
                Command += "|" + Encoder.Encode(Parameter);

            return Command;
        }

        public static string Get(Actions Action)
        {
            return Encoder.Encode(((int) Action).ToString());
        }

        public static string Get(Actions Action, string Parameter)
        {
            return Encoder.Encode(((int) Action).ToString()) + "|" + Encoder.Encode(Parameter);
        }

        public enum Actions
        {
            Unknown = -1,
            /// <summary>
            /// Values count up from 0, so Authenticate is 0 and AuthenticateOk is 10. These numbers
            /// are what is sent, so reordering or inserting members changes the messages.
            /// </summary>
            Authenticate,
            AuthenticateFail,
            LockSubtitle,
            UnlockSubtitle,
            AddSubtitle,
            ReloadUsers,
            ClearSubtitles,
            UpdateSubtitle,
            UpdateSubtitleValues,
            DeleteSubtitle,
            AuthenticateOk
        }
    }
}
