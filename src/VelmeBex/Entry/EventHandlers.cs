/*
 * Bridges modeless windows to Revit's API context. A window calls Raise with an argument, which is
 * stored under a lock, and the external event is then signalled. When Revit later calls Execute,
 * the argument is taken and cleared under the same lock and passed to the subclass. A second Raise
 * before Revit runs the handler replaces the first argument. EventHandlerWithWpfArg uses this to
 * plan and apply an incremental generation against the active document. It reports the counts and
 * changed phases, then releases the form's pending request.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using VelmeBex.Generation;

namespace VelmeBex
{
    /// <summary>
    /// A modeless window cannot change the document itself: it hands an argument to one of these handlers and raises
    /// its external event, and Revit runs <see cref="Execute(UIApplication, T)"/> in its API context.
    /// </summary>
    public abstract class EventHandlerWithArg<T> : IExternalEventHandler
    {
        private readonly object _lock = new object();
        private readonly ExternalEvent _externalEvent;
        private T _argument;

        protected EventHandlerWithArg()
        {
            // ExternalEvent.Create must run inside a valid Revit API context, so subclasses have
            // to be constructed there.
            _externalEvent = ExternalEvent.Create(this);
        }

        public void Raise(T argument)
        {
            lock (_lock)
                _argument = argument;
            _externalEvent.Raise();
        }

        public void Execute(UIApplication app)
        {
            T argument;
            lock (_lock)
            {
                argument = _argument;
                // Clearing the slot means an Execute without a new Raise receives default, which
                // is null for reference types.
                _argument = default;
            }
            Execute(app, argument);
        }

        public string GetName() => GetType().Name;

        protected abstract void Execute(UIApplication app, T argument);
    }

    public class EventHandlerWithStringArg : EventHandlerWithArg<string>
    {
        protected override void Execute(UIApplication app, string argument)
        {
            TaskDialog.Show("VelmeBex", argument);
        }
    }

    /// <summary>Runs the form's pending generation request: plans it, applies what changed, and reports.</summary>
    public class EventHandlerWithWpfArg : EventHandlerWithArg<Ui>
    {
        protected override void Execute(UIApplication app, Ui ui)
        {
            try
            {
                var model = ui.GetPendingGenerationModel();
                var uiDocument = app.ActiveUIDocument;
                if (uiDocument?.Document == null)
                {
                    TaskDialog.Show("VelmeBex", "Open a Revit project before generating.");
                    return;
                }

                // Plan compares the form's model with what was generated before; when nothing
                // differs, no change is written.
                var service = new IncrementalGenerationService(uiDocument.Document, uiDocument, app);
                var prepared = service.Plan(model);
                if (!prepared.Plan.HasChanges)
                {
                    TaskDialog.Show("VelmeBex", "No changes: the model is up to date with the form.");
                    return;
                }

                var result = service.Apply(prepared);
                // Lists each phase whose kind is not Unchanged as "key: kind", one per line.
                var phases = prepared.Plan.Changes
                    .Where(x => x.Kind != GenerationChangeKind.Unchanged)
                    .Select(x => $"{x.PhaseKey}: {x.Kind}");
                TaskDialog.Show("VelmeBex",
                    $"Generation complete: {result.CreatedCount} elements created, {result.DeletedCount} deleted."
                    + Environment.NewLine + string.Join(Environment.NewLine, phases));
            }
            catch (Exception ex)
            {
                // Any exception, including one from Plan or Apply, is shown in a dialog instead of
                // escaping to Revit.
                TaskDialog.Show("VelmeBex", "Generation failed: " + ex.Message);
            }
            finally
            {
                // Runs on every path, including both early returns, so the form's pending request
                // is released each time.
                ui.CompleteGenerationRequest();
            }
        }
    }
}
