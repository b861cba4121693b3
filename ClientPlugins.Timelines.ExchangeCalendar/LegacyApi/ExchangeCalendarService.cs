/*
 * Fetches calendar items in a date range from Exchange Web Services. GetCalendarItems builds a
 * SOAP client with transport-level security and basic authentication from the given credentials,
 * then passes it with a calendar view to GetItems. GetItems sends a shallow FindItem request
 * against the calendar folder and unwraps the first response message. Only item IDs are requested,
 * so the returned items carry little beyond their identifiers.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Collections.Generic;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            #region Create Exchange service endpoints

            var endpointRequestor = new Uri(Office365Settings.ExchangeWebServices);
            var serviceBinding = new BasicHttpBinding() { Security = { Mode = BasicHttpSecurityMode.Transport, Transport = { ClientCredentialType = HttpClientCredentialType.Basic } } };
            var ewsRequestor = new EndpointAddress(endpointRequestor);
            using var client = new ExchangeServicePortTypeClient(serviceBinding, ewsRequestor);

            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;

            #endregion

            #region Build Calendar view request

            // MaxEntriesReturnedSpecified must be true, or the serializer leaves out the 500-entry
            // cap.
            var calendarView = new CalendarViewType
                { StartDate = from, EndDate = to, MaxEntriesReturned = 500, MaxEntriesReturnedSpecified = true };

            #endregion

            // FindItem runs eagerly inside GetItems, so the request finishes before the
            // using-declared client is disposed on return.
            return GetItems(client, calendarView);
        }

        #region Private helpers methods

        private static IEnumerable<CalendarItemType> GetItems(ExchangeServicePortTypeClient client, CalendarViewType calendarView)
        {
            var request = new FindItemType();
            ItemResponseShapeType item;
            request.ParentFolderIds = new[] { new DistinguishedFolderIdType() };
            request.Traversal = ItemQueryTraversalType.Shallow;
            // The Id is set on the element created two lines up, which points the search at the
            // mailbox's default calendar folder.
            request.ParentFolderIds[0].Id = DistinguishedFolderIdNameType.calendar;
            request.Item = calendarView;
            item = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.IdOnly };
            request.ItemShape = item;
            var findItemResponse = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, request));
            // Only the first response message is checked, and any class other than Success throws.
            if(findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                throw new Exception($"Calendar items request error ResponseClass[{findItemResponse.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}] ResponseCode[{findItemResponse.FindItemResponse1.ResponseMessages.Items[0].MessageText}]");

            // The casts assume the root folder holds a plain array of items.
            var result = (ArrayOfRealItemsType)((FindItemResponseMessageType)findItemResponse.FindItemResponse1.ResponseMessages.Items[0])
                .RootFolder.Item;

            // A null Items array means no matches, which gives an empty array rather than null.
            if (result.Items != null)
                return result.Items.Cast<CalendarItemType>();

            return new CalendarItemType[0];
        }

        #endregion
    }
}
