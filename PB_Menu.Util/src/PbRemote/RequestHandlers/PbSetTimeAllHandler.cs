/*
 * Applies a remotely requested clock time or time zone through the injected DateTimeUtil. Each
 * command and its All variant call the same method. Both methods report the command as handled
 * even when parsing or applying fails, and they record failures only at Trace level.
 */
using System;
using System.Linq;
using Sellaza.Core;
using Sellaza.Log;
using Sellaza.Net.Protocol.PbRemoting;
using PB_Menu.Util.PbRemote.RequestHandlers;

namespace PB_Menu.Util.PbRemote.RequestHandlers
{
    public class PbSetTimeAllHandler : IPbRemotingCommandHandler
    {
        private static readonly ILog _log = LogManager.GetLog(typeof(PbSetTimeAllHandler));
        private readonly DateTimeUtil _util;

        public PbSetTimeAllHandler(DateTimeUtil util)
        {
            _util = util;
        }

        public bool ProcessPbRemotingCommand(PbRemotingMessage msg)
        {
            switch (msg.Command)
            {
                case "PBSetTime":
                    SetTime(msg.Arguments);
                    return true;
                case "PBSetTimeAll":
                    SetTime(msg.Arguments);
                    return true;
                case "PBSetTimezone":
                    SetTimezone(msg.Arguments);
                    return true;
                case "PBSetTimezoneAll":
                    SetTimezone(msg.Arguments);
                    return true;
            }

            return false;
        }

        private void SetTimezone(string[] arguments)
        {
            try
            {
                // Matches the first argument exactly against each zone Id; a missing argument or
                // no matching zone throws and lands in the catch.
                var timeZoneInformation = TimeConfigService.TimeZones.First(t => t.Id == arguments[0]);
                if (timeZoneInformation != null) _util.ApplyTimeZone(timeZoneInformation);
            }
            catch (Exception)
            {
                _log.Trace("Remote Command: SetTimezone failed");
            }
        }

        private void SetTime(string[] arguments)
        {
            try
            {
                // Expects year/month/day/hour/minute/second as slash-separated integers; parts
                // beyond six are ignored, fewer than six throw IndexOutOfRange, and a non-number
                // throws FormatException.
                var parts = arguments[0].Split('/').Select(a => Int32.Parse(a)).ToArray();
                // An out-of-range field, such as month 13, makes the DateTime constructor throw;
                // the resulting value has unspecified kind.
                var dateTime = new DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
                _util.ApplyTime(dateTime);
            }
            catch (Exception)
            {
                _log.Trace("Remote Command: SetTime failed");
            }
        }
    }
}
