/*
 * Sets installer properties from values in the package's tables and from the clock, each action
 * wrapped by TryCustomAction so that an exception ends it with Failure. The two URL actions format
 * each row's template with session.Format and keep the result only if it forms an absolute URI.
 * They then store its normalized text in the property named by the row.
 */
using System;
using System.Globalization;
using Microsoft.Deployment.WindowsInstaller;

namespace ElvaVio.Install.Common.CustomActions
{
    public static class GeneralActions
    {
        [CustomAction]
        public static ActionResult CreateUrlValues(Session session)
        {
            if (session == null) { throw new ArgumentNullException(nameof(session)); }

            session.Log("Starting CreateUrlValues action..");

            return Utility.TryCustomAction(session, () =>
            {
                using (var view = session.Database.OpenView("select `Value`, `PropertyName` from `UrlValues`"))
                {
                    if (view == null)
                    {
                        session.Log("Unable to open view into UrlValues table.");
                        return ActionResult.Failure;
                    }

                    view.Execute();

                    Record record = view.Fetch();
                    while (record != null)
                    {
                        if (Uri.TryCreate(session.Format(record.GetString(1)), UriKind.Absolute, out Uri createdUri))
                        {
                            session[record.GetString(2)] = createdUri.ToString();
                        }

                        record = view.Fetch();
                    }
                }

                return ActionResult.Success;
            });
        }

        [CustomAction]
        public static ActionResult CreateRegistrationValues(Session session)
        {
            if (session == null) { throw new ArgumentNullException(nameof(session)); }

            session.Log("Starting CreateRegistrationValues action..");

            return Utility.TryCustomAction(session, () =>
            {
                using (var view = session.Database.OpenView("select `UrlValue`, `UrlPropertyName`, `RegistryKeyValue`, `RegistryKeyPropertyName` from `RegistrationValues`"))
                {
                    if (view == null)
                    {
                        session.Log("Unable to open view into RegistrationValues table.");
                        return ActionResult.Failure;
                    }

                    view.Execute();

                    Record record = view.Fetch();
                    while (record != null)
                    {
                        if (Uri.TryCreate(session.Format(record.GetString(1)), UriKind.Absolute, out Uri createdUri))
                        {
                            session[record.GetString(2)] = createdUri.ToString();
                        }

                        // The registry value is copied as stored, without session.Format, and is
                        // set even when the URL in the same row was skipped.
                        session[record.GetString(4)] = record.GetString(3);

                        record = view.Fetch();
                    }
                }

                return ActionResult.Success;
            });
        }


        [CustomAction]
        public static ActionResult SetDateTimeProperties(Session session)
        {
            if (session == null) { throw new ArgumentNullException(nameof(session)); }

            session.Log("Starting SetDateTimeProperties action...");

            return Utility.TryCustomAction(session, () =>
            {
                // The 's' format writes yyyy-MM-ddTHH:mm:ss with no zone marker, so the local and
                // UTC properties differ only by their names.
                session["CurrentDateTime"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);

                session["CurrentDateTimeUtc"] = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);

                return ActionResult.Success;
            });
        }
    }
}
