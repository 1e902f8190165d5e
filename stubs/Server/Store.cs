// Stand-in for the catering company's web service: the state it keeps in memory, loaded from
// data.json. Dates there are written for 2000-01-01, which stands for the day the server starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DeliveryBusiness;
using FusionClientApp.Models;

namespace StandInServer
{
    public class Staff
    {
        public int StaffId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class Equipment : EquipmentModel
    {
        public int ItemPk { get; set; }
    }

    public class StoredFile : StoredFileView
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// One delivery update: who sent it, when, from where, and what it kept.
    /// </summary>
    public class StatusUpdate
    {
        public int StaffId { get; set; }
        public DeliveryStatus Status { get; set; }
        public DateTime Time { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longtitude { get; set; }
        public decimal? Weight { get; set; }
        public string Note { get; set; }
    }

    public class EventRecord
    {
        public int CustomerId { get; set; }
        public EventModel Event { get; set; }
        public List<StatusUpdate> Updates { get; set; } = new List<StatusUpdate>();
    }

    public class Store
    {
        static readonly DateTime DataDay = new DateTime(2000, 1, 1);

        public string DatabaseName { get; set; }
        public List<Staff> Staff { get; set; }
        public List<CustomerModel> Customers { get; set; }
        public List<EventRecord> Events { get; set; }
        public List<Equipment> Equipment { get; set; }
        public List<StoredFile> StoredFiles { get; set; }
        /// <summary>
        /// Sign-in tokens the verification service issued, with the customer each stands for.
        /// </summary>
        public Dictionary<string, int> Tokens { get; } = new Dictionary<string, int>();

        public static Store Load(string path)
        {
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
            var shift = DateTime.Today - DataDay;
            foreach (var record in store.Events)
            {
                var e = record.Event;
                var d = e.Delivery;
                e.EventStart += shift;
                d.EquipmentOnsite += shift;
                d.FoodOnsite += shift;
                d.PickupOnsite += shift;
                d.EqActLeave += shift; d.EqActArrive += shift; d.EqActComplete += shift;
                d.FdActLeave += shift; d.FdActArrive += shift; d.FdActComplete += shift;
                d.PuActLeave += shift; d.PuActArrive += shift; d.PuActComplete += shift;
            }
            return store;
        }

        public EventRecord FindEvent(int id)
        {
            return Events.FirstOrDefault(r => r.Event.EventId == id);
        }

        /// <summary>
        /// Applies a delivery update to the event's delivery, of the event's own type.
        /// </summary>
        public void ApplyStatus(EventRecord record, EventView view)
        {
            var d = record.Event.Delivery;
            var status = (DeliveryStatus)view.DeliveryStatus;
            var now = DateTime.Now;
            var type = d.Type;
            switch (status)
            {
                case DeliveryStatus.Enroute:
                    if (type == "E") d.EqActLeave = now; else if (type == "F") d.FdActLeave = now; else if (type == "P") d.PuActLeave = now;
                    break;
                case DeliveryStatus.Arrived:
                    if (type == "E") d.EqActArrive = now; else if (type == "F") d.FdActArrive = now; else if (type == "P") d.PuActArrive = now;
                    break;
                case DeliveryStatus.Completed:
                    if (type == "E") d.EqActComplete = now; else if (type == "F") d.FdActComplete = now; else if (type == "P") d.PuActComplete = now;
                    break;
            }
            var keepsWeight = status == DeliveryStatus.UpdateWeight || status == DeliveryStatus.LoadedOnToVehicle;
            var keepsNote = status == DeliveryStatus.Note || status == DeliveryStatus.POD || status == DeliveryStatus.PartialDelivery;
            record.Updates.Add(new StatusUpdate
            {
                StaffId = view.StaffId,
                Status = status,
                Time = now,
                Latitude = view.Latitude,
                Longtitude = view.Longtitude,
                Weight = keepsWeight ? view.Weight : (decimal?)null,
                Note = keepsNote ? view.Note : null
            });
            Console.WriteLine("Delivery/Status: event {0} ({1}) {2} by staff {3}{4}{5}", record.Event.EventId, type, status, view.StaffId,
                keepsWeight ? ", weight " + view.Weight : "", keepsNote ? ", note \"" + view.Note + "\"" : "");
        }

        public int AddFile(StoredFileView view, int eventId)
        {
            var file = new StoredFile
            {
                Id = StoredFiles.Count == 0 ? 1 : StoredFiles.Max(f => f.Id) + 1,
                EventId = eventId,
                StaffId = view.StaffId,
                Filename = view.Filename,
                StoredFileType = view.StoredFileType,
                Data = view.Data
            };
            StoredFiles.Add(file);
            Console.WriteLine("StoredFile: {0} {1} \"{2}\" stored as {3} for event {4}", file.StoredFileType, file.Data.Length, file.Filename, file.Id, eventId);
            return file.Id;
        }
    }
}
