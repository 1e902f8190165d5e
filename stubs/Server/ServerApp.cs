// Stand-in for the catering company's web service (base /api/) and its sign-in service (base
// /verification/api/): every endpoint answers from the state in Store, and each write changes it.
using System;
using System.Linq;
using System.Text;
using DeliveryBusiness;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace StandInServer
{
    public static class ServerApp
    {
        public static WebApplication Create(string[] args, string dataPath)
        {
            var store = Store.Load(dataPath);
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            {
                var http = context.HttpContext;
                if (http.Request.Path.StartsWithSegments("/api/AuthorizedStaff", StringComparison.OrdinalIgnoreCase))
                    return await next(context);
                lock (store)
                {
                    if (!IsAuthorized(store, http.Request.Headers.Authorization))
                        return Results.Unauthorized();
                }
                return await next(context);
            });

            api.MapGet("/AuthorizedStaff", (HttpRequest request) =>
            {
                lock (store)
                {
                    var staff = FindStaff(store, request.Headers.Authorization);
                    return staff == null ? Results.Unauthorized() : Results.Json(new StaffView { StaffId = staff.StaffId, Name = staff.Name });
                }
            });

            api.MapGet("/Customers/{email}", (string email) =>
            {
                lock (store)
                {
                    var customer = store.Customers.FirstOrDefault(c => string.Equals(c.e_mail, email, StringComparison.OrdinalIgnoreCase));
                    if (customer == null)
                        return Results.NotFound();
                    // The password stays here: only the verification service checks it.
                    var body = System.Text.Json.JsonSerializer.SerializeToNode(customer).AsObject();
                    body.Remove("cus_pwd");
                    return Results.Json(body);
                }
            });

            api.MapGet("/Events/customer/{cusid:int}", (int cusid, bool? getAll) =>
            {
                lock (store)
                {
                    return Results.Json(store.Events
                        .Where(r => r.CustomerId == cusid && (getAll == true || r.Event.EventStart >= DateTime.Today))
                        .Select(r => r.Event).ToList());
                }
            });

            api.MapGet("/Events/Id/{id:int}", (int id) =>
            {
                lock (store)
                {
                    var record = store.FindEvent(id);
                    return record == null ? Results.NotFound() : Results.Json(record.Event);
                }
            });

            api.MapGet("/Equipment/Id/{id:int}", (int id) =>
            {
                lock (store)
                {
                    var equipment = store.Equipment.FirstOrDefault(e => e.ItemPk == id);
                    return equipment == null ? Results.NotFound() : Results.Json(new { equipment.PhotoFk, equipment.EquipmentUrl });
                }
            });

            api.MapPost("/storedfile/Id/{id:int}", (int id) =>
            {
                lock (store)
                {
                    var file = store.StoredFiles.FirstOrDefault(f => f.Id == id);
                    if (file == null)
                        return Results.NotFound();
                    var svg = file.StoredFileType == StoredFileType.Signature;
                    return Results.Bytes(Convert.FromBase64String(file.Data), svg ? "image/svg+xml" : "image/png");
                }
            });

            api.MapPost("/StoredFile", (StoredFileView view) =>
            {
                lock (store)
                {
                    if (store.FindEvent(view.EventId) == null)
                        return Results.NotFound();
                    return Results.Json(store.AddFile(view, view.EventId));
                }
            });

            api.MapPost("/LocationStoredFile", (LocationStoredFileView view) =>
            {
                lock (store)
                {
                    if (view.EventInfo == null || view.EventInfo.Count == 0 || view.EventInfo.Any(i => store.FindEvent(i.First) == null))
                        return Results.NotFound();
                    return Results.Json(view.EventInfo.Select(i => store.AddFile(view.StoredFileView, i.First)).ToList());
                }
            });

            api.MapPut("/Delivery/Status", (EventView view) =>
            {
                lock (store)
                {
                    var record = store.FindEvent(view.EventId);
                    if (record == null)
                        return Results.NotFound();
                    store.ApplyStatus(record, view);
                    return Results.Json(record);
                }
            });

            api.MapPut("/Location/{id:int}", (int id, LocationView view) =>
            {
                lock (store)
                {
                    var records = (view.EventPks ?? new System.Collections.Generic.List<int>()).Select(store.FindEvent).ToList();
                    if (records.Count == 0 || records.Contains(null))
                        return Results.NotFound();
                    foreach (var record in records)
                        store.ApplyStatus(record, view.EventView);
                    return Results.Json(records);
                }
            });

            api.MapPut("/Events/Contract/{id:int}", (int id) =>
            {
                lock (store)
                {
                    var record = store.FindEvent(id);
                    if (record == null)
                        return Results.NotFound();
                    if (record.Event.Status == "Pending")
                    {
                        record.Event.Status = "Confirmed";
                        Console.WriteLine("Events/Contract: event {0} Confirmed", id);
                    }
                    return Results.Json(record.Event.Status);
                }
            });

            app.MapGet("/verification/api/Customer", (HttpRequest request, string id, string pwd) =>
            {
                lock (store)
                {
                    var credentials = Decode(request.Headers.Authorization);
                    var separator = credentials == null ? -1 : credentials.IndexOf(':');
                    if (separator < 0 || credentials.Substring(0, separator) != store.DatabaseName)
                        return Results.Unauthorized();
                    var customer = store.Customers.FirstOrDefault(c => string.Equals(c.e_mail, id, StringComparison.OrdinalIgnoreCase) && c.cus_pwd == pwd);
                    if (customer == null)
                        return Results.Json("Invalid customer credentials", statusCode: StatusCodes.Status404NotFound);
                    var token = Guid.NewGuid().ToString("N");
                    store.Tokens[token] = customer.cusid;
                    Console.WriteLine("Verification: token issued for customer {0}", customer.cusid);
                    return Results.Json(token);
                }
            });

            return app;
        }

        static bool IsAuthorized(Store store, string authorization)
        {
            return authorization != null && (store.Tokens.ContainsKey(authorization) || FindStaff(store, authorization) != null);
        }

        static Staff FindStaff(Store store, string authorization)
        {
            var credentials = Decode(authorization);
            return credentials == null ? null : store.Staff.FirstOrDefault(s => credentials == s.Email + ":" + s.Password);
        }

        static string Decode(string base64)
        {
            try
            {
                return string.IsNullOrEmpty(base64) ? null : Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
