/*
 * MessageGroup is an observable collection of Message items with a Date; the constructor copies
 * the given messages into it and stores the date.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class MessageGroup : ObservableCollection<Message>
    {
        public DateTime Date
        {
            get;
            set;
        }

        public MessageGroup(IEnumerable<Message> messages, DateTime date)
            : base(messages)
        {
            Date = date;
        }
    }
}
