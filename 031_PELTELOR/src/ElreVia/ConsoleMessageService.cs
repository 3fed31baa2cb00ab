/*
 * Shows messages and prompts on the console: errors, warnings and information go to standard
 * error, and answers are read from the keyboard. The interface overloads that take detail
 * handlers, message keys, arguments or stored-result texts drop those extras and forward to the
 * core Error, Warning, Information and Prompt methods. Button-style prompts are turned into a
 * numbered list by PromptInternal, which hands off to MultipleChoicePrompt; the item-selection
 * prompt runs its own loop that toggles items by number and ends on a result key. The shared
 * Silent flag makes each prompt return its default or initial selection without reading input.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace ElreVia
{
    internal class ConsoleMessageService : IMessageService5
    {
        /// <summary>
        /// Backing field for Silent, set at construction and changeable later through the property;
        /// only the prompt methods read it, so Error, Warning and Information still write when
        /// silent.
        /// </summary>
        private bool _bSilent;

        internal ConsoleMessageService(bool bSilent)
        {
            _bSilent = bSilent;
        }

        #region IMessageService5 Members

        /// <summary>
        /// The details handler and its arguments are never invoked; only the message is written,
        /// through Error.
        /// </summary>
        public void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        { Error(stMessage); }
        public void WarningWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        { Warning(stMessage); }
        public void InformationWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        { Information(stMessage); }
        /// <summary>
        /// The details handler is ignored and the prompt behaves exactly like the three-argument
        /// Prompt.
        /// </summary>
        public PromptResult PromptWithDetails(
            string stMessage,
            PromptChoice choice,
            PromptResult defaultResult,
            EventHandler detailsClickHandler,
            EventArgs detailsClickArgs)
        { return Prompt(stMessage, choice, defaultResult); }
        public PromptResult PromptWithDetails(
            string stMessage,
            object[] items,
            PromptChoice choice,
            PromptResult defaultResult,
            out bool[] selection,
            EventHandler detailsClickHandler,
            EventArgs detailsClickArgs)
        { return Prompt(stMessage, items, choice, defaultResult, out selection); }
        /// <summary>
        /// The store-result text and key are ignored, so no answer is remembered between calls;
        /// ResetStoredResult has nothing to clear for the same reason.
        /// </summary>
        public PromptResult PromptWithDetails(
            string stMessage,
            PromptChoice choice,
            PromptResult defaultResult,
            string stStoreResultText,
            string stStoredResultKey,
            EventHandler detailsClickHandler,
            EventArgs detailsClickArgs)
        { return Prompt(stMessage, choice, defaultResult); }

        #endregion

        #region IMessageService4 Members

        /// <summary>
        /// The message key and arguments are not used to format anything; stMessage is written
        /// exactly as passed.
        /// </summary>
        public void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        { Error(stMessage); }

        public void WarningWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        { Warning(stMessage); }

        public void InformationWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        { Information(stMessage); }

        public PromptResult PromptWithDetails(
            string stMessage,
            PromptChoice choice,
            PromptResult defaultResult,
            EventHandler detailsClickHandler,
            EventArgs detailsClickArgs,
            string stMessageKey,
            params object[] messageArguments)
        { return Prompt(stMessage, choice, defaultResult); }

        public PromptResult PromptWithDetails(
            string stMessage,
            object[] items,
            PromptChoice choice,
            PromptResult defaultResult,
            out bool[] selection,
            EventHandler detailsClickHandler,
            EventArgs detailsClickArgs,
            string stMessageKey,
            params object[] messageArguments)
        { return Prompt(stMessage, items, choice, defaultResult, out selection); }

        public PromptResult PromptWithDetails(
            string stMessage,
            PromptChoice choice,
            PromptResult defaultResult,
            string stStoreResultText,
            string stStoredResultKey,
            EventHandler detailsClickHandler,
            EventArgs detailsClickArgs,
            string stMessageKey,
            params object[] messageArguments)
        { return Prompt(stMessage, choice, defaultResult); }

        /// <summary>
        /// The details handler is dropped here, while the key and arguments are passed on to
        /// MultipleChoicePrompt, which does not use them either.
        /// </summary>
        public int MultipleChoicePromptWithDetails(string stMessage, string[] options, int nInitialSelection, bool bCancellable, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            return MultipleChoicePrompt(stMessage, options, nInitialSelection, bCancellable, stMessageKey, messageArguments);
        }
        #endregion

        #region IMessageService3 Members


        /// <summary>
        /// Returns the chosen zero-based index, the initial selection on an empty line or in silent
        /// mode, or -1 when cancelled. Example with options {"Yes","No"} and nInitialSelection 1:
        /// Enter returns 1, "0" returns 0, and "5" prints the invalid-input message with highest
        /// index 1 and asks again.
        /// </summary>
        public int MultipleChoicePrompt(string stMessage, string[] options, int nInitialSelection, bool bCancellable, string stMessageKey, params object[] messageArguments)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (options.Length < 2)
            {
                throw new ArgumentException("There must be at least two options.");

            }
            // Validation runs before the silent check, so a null or single-entry options array
            // throws even when silent.
            if (Silent)
            {
                return nInitialSelection;
            }
            Console.WriteLine(stMessage);
            // options[nInitialSelection] is indexed directly, so the initial selection must lie
            // within options or this line throws.
            Console.WriteLine(Properties.Resources.MultipleChoicePromptHeader, options[nInitialSelection]);
            if (bCancellable)
            {
                Console.WriteLine(Properties.Resources.PromptCancelHeader);
            }
            for (int i = 0; i < options.Length; i++)
            {
                Console.WriteLine("{0}: {1}", i, options[i]);
            }
            while (true)
            {
                Console.Write("->");
                // Only number characters are passed as the input filter here, and no key handler
                // is supplied.
                string sInput = ConsoleUtils.ReadLine(bCancellable, char.IsNumber, false, null);
                // A null line counts as cancellation only when the prompt is cancellable;
                // otherwise it falls through to the invalid-input message and the loop repeats.
                if (bCancellable && sInput == null)
                {
                    return -1;
                }
                if (sInput != null && sInput.Length == 0)
                {
                    return nInitialSelection;
                }
                int selection;
                // The text is trimmed before parsing, and only 0 through options.Length - 1 is
                // accepted.
                if (sInput != null && int.TryParse(sInput.Trim(), out selection))
                {
                    if ((selection >= 0) && (selection < options.Length))
                    {
                        return selection;
                    }
                }
                // The message receives the rejected text and the highest valid index, for example
                // 2 when there are three options.
                Console.WriteLine(Properties.Resources.PromptInvalidInput, sInput, options.Length - 1);
            }
        }
        #endregion

        #region IMessageService2 Members

        public void Error(string stMessage, string stMessageKey, params object[] messageArguments)
        { Error(stMessage); }

        public void Warning(string stMessage, string stMessageKey, params object[] messageArguments)
        { Warning(stMessage); }

        public void Information(string stMessage, string stMessageKey, params object[] messageArguments)
        { Information(stMessage); }

        public PromptResult Prompt(
            string stMessage,
            PromptChoice choice,
            PromptResult defaultResult,
            string stMessageKey,
            params object[] messageArguments)
        { return Prompt(stMessage, choice, defaultResult); }

        public PromptResult Prompt(
            string stMessage,
            object[] items,
            PromptChoice choice,
            PromptResult defaultResult,
            out bool[] selection,
            string stMessageKey,
            params object[] messageArguments)
        { return Prompt(stMessage, items, choice, defaultResult, out selection); }

        public PromptResult Prompt(
            string stMessage,
            PromptChoice choice,
            PromptResult defaultResult,
            string stStoreResultText,
            string stStoredResultKey,
            string stMessageKey,
            params object[] messageArguments)
        { return Prompt(stMessage, choice, defaultResult); }

        #endregion

        #region IMessageService Members

        public PromptResult Prompt(
            string stMessage,
            PromptChoice choice,
            PromptResult defaultResult,
            string stStoreResultText,
            string stStoredResultKey)
        { return Prompt(stMessage, choice, defaultResult); }

        public void ResetStoredResult(string stStoredResultKey)
        { }
        #endregion

        #region ISilencableMessageService Members

        public bool Silent
        {
            get
            {
                return _bSilent;
            }
            set
            {
                _bSilent = value;
            }
        }
        #endregion

        /// <summary>
        /// Formats stMessage into the Error resource string and writes it to standard error rather
        /// than standard output, whether or not Silent is set.
        /// </summary>
        public void Error(string stMessage)
        {
            Console.Error.WriteLine(Properties.Resources.Error, stMessage);
        }

        public void Warning(string stMessage)
        {
            Console.Error.WriteLine(Properties.Resources.Warning, stMessage);
        }

        public void Information(string stMessage)
        {
            Console.Error.WriteLine(Properties.Resources.Inforrmation, stMessage);
        }

        /// <summary>
        /// Maps each of the seven listed results to its localized label; any other value throws
        /// ArgumentException.
        /// </summary>
        private string Localize(PromptResult result)
        {
            switch (result)
            {
                case PromptResult.OK:
                    return Properties.Resources.Option_OK;
                case PromptResult.Abort:
                    return Properties.Resources.Option_Abort;
                case PromptResult.Cancel:
                    return Properties.Resources.Option_Cancel;
                case PromptResult.Ignore:
                    return Properties.Resources.Option_Ignore;
                case PromptResult.No:
                    return Properties.Resources.Option_No;
                case PromptResult.Retry:
                    return Properties.Resources.Option_Retry;
                case PromptResult.Yes:
                    return Properties.Resources.Option_Yes;
                default:
                    throw new ArgumentException("result");
            }
        }

        /// <summary>
        /// Prompts the user to pick one of the given results by entering its number.
        /// </summary>
        /// <param name="stMessage">Question to present to the user</param>
        /// <param name="defaultResult">Default result, which is returned in non-interactive mode (no user input)</param>
        /// <param name="choices">Choices, in order, to present to the user as a numbered list.</param>
        /// <returns>Which item the user selected.</returns>
        private PromptResult PromptInternal(string stMessage, PromptResult defaultResult, params PromptResult[] choices)
        {
            // Labels keep the order of choices, so the index MultipleChoicePrompt returns maps
            // straight back into choices.
            string[] options = Array.ConvertAll(choices, Localize);
            // IndexOf yields -1 when defaultResult is not among choices, which
            // MultipleChoicePrompt cannot display, so the default must be one of the offered
            // results.
            int nInitialPosition = Array.IndexOf(choices, defaultResult);
            // Cancellation is disabled, so -1 is never returned and choices[nChoice] stays in
            // range. Example: YesNo with default No gives options {Yes, No} and initial position
            // 1; Enter returns 1, which maps to No.
            int nChoice = MultipleChoicePrompt(stMessage, options, nInitialPosition, false, "");
            return choices[nChoice];
        }
        #region IMessageService Members
        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult)
        {

            // In silent mode the default is returned before choice is checked, so an unsupported
            // choice does not throw here.
            if (Silent)
            {
                return defaultResult;
            }
            switch (choice)
            {
                // A plain OK prompt shows the message through Information, waits for Enter and
                // returns OK regardless of defaultResult.
                case PromptChoice.OK:
                    Information(stMessage);
                    Console.WriteLine(Properties.Resources.EnterToContinue);
                    Console.ReadLine();
                    return PromptResult.OK;
                case PromptChoice.OKCancel:
                    return PromptInternal(stMessage, defaultResult, PromptResult.OK, PromptResult.Cancel);
                case PromptChoice.YesNo:
                    return PromptInternal(stMessage, defaultResult, PromptResult.Yes, PromptResult.No);
                case PromptChoice.YesNoCancel:
                    return PromptInternal(stMessage, defaultResult, PromptResult.Yes, PromptResult.No, PromptResult.Cancel);
                case PromptChoice.RetryCancel:
                    return PromptInternal(stMessage, defaultResult, PromptResult.Retry, PromptResult.Cancel);
                case PromptChoice.AbortRetryIgnore:
                    return PromptInternal(stMessage, defaultResult, PromptResult.Abort, PromptResult.Retry, PromptResult.Ignore);
                default:
                    throw new ArgumentException("choice");
            }
        }

        public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection)
        {
            if (items == null)
            {
                throw new ArgumentNullException("options");
            }
            // Silent mode still allocates the selection array, so callers always get one entry per
            // item, all false.
            if (Silent)
            {
                selection = new bool[items.Length];
                return defaultResult;
            }
            selection = new bool[items.Length];
            string[] Keys;
            string[] Help;
            PromptResult[] results;
            // Only OK, OKCancel, RetryCancel and YesNo are supported here; any other choice
            // throws.
            switch (choice)
            {
                case PromptChoice.OK:
                    // The first character of each Key resource serves as the hotkey matched by the
                    // key handler below.
                    Keys = new[] { Properties.Resources.Key_OK };
                    Help = new[] { Properties.Resources.Help_OK };
                    results = new[] { PromptResult.OK };
                    break;
                case PromptChoice.OKCancel:
                    Keys = new[] { Properties.Resources.Key_OK, Properties.Resources.Key_Cancel };
                    Help = new[] { Properties.Resources.Help_OK, Properties.Resources.Help_Cancel };
                    results = new[] { PromptResult.OK, PromptResult.Cancel };
                    break;
                case PromptChoice.RetryCancel:
                    Keys = new[] { Properties.Resources.Key_Retry, Properties.Resources.Key_Cancel };
                    Help = new[] { Properties.Resources.Help_Retry, Properties.Resources.Help_Cancel };
                    results = new[] { PromptResult.Retry, PromptResult.Cancel };
                    break;
                case PromptChoice.YesNo:
                    Keys = new[] { Properties.Resources.Key_Yes, Properties.Resources.Key_No };
                    Help = new[] { Properties.Resources.Help_Yes, Properties.Resources.Help_No };
                    results = new[] { PromptResult.Yes, PromptResult.No };
                    break;
                default:
                    throw new ArgumentException("choice");
            }
            // The default must be one of the results for this choice, because the header and the
            // cancel path compare against results[0] and results[1].
            if(Array.IndexOf(results,defaultResult)==-1) { 
                    throw new ArgumentException("defaultResult");
            }
            // The number of characters necessary to represent the selection array in decimal
            double numDigits = Math.Ceiling(Math.Log10(Math.Max(selection.Length, 2)));
            // Called by the readline function when a key is pressed
            var decisionKeyHandler = new Func<StringBuilder, ConsoleKeyInfo, ConsoleUtils.ProcessState>((StringBuilder buffer, ConsoleKeyInfo key) =>
            {
                // Digits are allowed while the buffer is shorter than numDigits. Example with 12
                // items: numDigits is 2, so "1" and "11" can be typed but a third digit is
                // refused.
                if (char.IsDigit(key.KeyChar))
                {
                    if (buffer.Length < numDigits)
                    {
                        return ConsoleUtils.ProcessState.HandlingOwnKeyChange;
                    }
                    return ConsoleUtils.ProcessState.KeyForbidden;
                }
                else
                {
                    // Keys are compared on their first character, ignoring case; on the first
                    // match the buffer is replaced by the result's enum name, such as "Cancel",
                    // and submitted for the Enum.TryParse below.
                    for (int i = 0; i < Keys.Length; i++)
                    {
                        if (char.ToLower(Keys[i][0]) == char.ToLower(key.KeyChar))
                        {
                            buffer.Clear();
                            buffer.Append(results[i].ToString());
                            return ConsoleUtils.ProcessState.SubmitWasPerformed;
                        }
                    }
                }
                // A key that is neither a digit nor a hotkey gets the same state as an accepted
                // digit.
                return ConsoleUtils.ProcessState.HandlingOwnKeyChange;
            });
            // The message, header and item list are redrawn on each pass so toggled items show
            // their new state.
            while (true)
            {
                Console.WriteLine(stMessage);
                // With a single result only the default is named; with two or more the header also
                // names whichever of the first two results is not the default, for example No when
                // YesNo defaults to Yes.
                if (results.Length == 1)
                {
                    Console.WriteLine(Properties.Resources.MultiSelectHeader, string.Join(" ", Help), Localize(defaultResult));
                }
                else if (results.Length >= 2)
                {
                    Console.WriteLine(Properties.Resources.MultiSelectHeaderCancellable, string.Join(" ", Help), Localize(defaultResult), Localize((defaultResult == results[1]) ? results[0] : results[1]));
                }
                // Selected items are framed with asterisks; unselected ones are padded with
                // spaces.
                for (int i = 0; i < items.Length; i++)
                {
                    if (selection[i])
                    {
                        Console.WriteLine("*{0}*: {1}", i, items[i]);
                    }
                    else
                    {
                        Console.WriteLine(" {0} : {1}", i, items[i]);
                    }
                }
                Console.Write("->");
                // Cancellation is allowed only when there are at least two results.
                string decision = ConsoleUtils.ReadLine(results.Length > 1, char.IsDigit, false, decisionKeyHandler);
                // On cancellation the result returned is whichever of the first two is not the
                // default: OKCancel defaulting to OK returns Cancel, and defaulting to Cancel
                // returns OK.
                if (decision == null)
                {
                    if (defaultResult != results[1])
                    {
                        return results[1];
                    }
                    return results[0];
                }
                else if (decision.Length == 0)
                {
                    // Enter on an empty line selects the default result
                    return defaultResult;
                }
                else
                {
                    int index;
                    // A number toggles that item. Example: entering 3 selects item 3, entering 3
                    // again clears it, and the list is redrawn each time.
                    if (int.TryParse(decision, out index))
                    {
                        if (index < selection.Length)
                        {
                            selection[index] = !selection[index];
                        }
                        else
                        {
                            // An index past the last item only beeps, and the loop asks again with
                            // the selection unchanged.
                            Console.Beep();
                        }
                    }
                    else
                    {
                        PromptResult result;
                        // Turns the enum name placed in the buffer by the key handler back into a
                        // PromptResult and returns it; text that does not parse beeps and the loop
                        // repeats.
                        if (Enum.TryParse(decision, out result))
                        {
                            return result;
                        }
                        Console.Beep();
                    }
                }
            }
        }
        #endregion
    }
}
