/*
 * Wraps the asynchronous Guide message box in a call that is polled every update. The first call
 * opens the box, and later calls return null until the callback has stored a result, which is
 * handed back once and then cleared.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace HalloweenGame
{
    class SimpleMessageBox
    {
        static int? dialogResult = null;

        public static bool Showing { get; set; }

        public static int? ShowMessageBox(PlayerIndex? playerIndex, string title, string text, IEnumerable<string> buttons, int focusButton, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon icon)
        {
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                return null;
            }

            // A stored result is returned only once, and Showing is cleared so the next call can
            // open a new box.
            if (dialogResult.HasValue)
            {
                int? result = dialogResult;
                dialogResult = null;
                Showing = false;

                return result;
            }

            if (Showing)
            {
                return null;
            }

            Showing = true;

            if (playerIndex.HasValue)
            {
                Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(playerIndex.Value, title, text, buttons, focusButton, icon, MessageBoxEnd, null);
            }
            else
            {
                Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(title, text, buttons, focusButton, icon, MessageBoxEnd, null);
            }

            return null;
        }

        private static void MessageBoxEnd(IAsyncResult result)
        {
            // A box closed without a choice gives null, which is stored as -1 so that HasValue
            // still marks the box as finished.
            dialogResult = Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
            if (!dialogResult.HasValue)
            {
                dialogResult = -1;
            }
        }
    }
}
