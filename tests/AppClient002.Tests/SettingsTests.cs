/*
 * Fills many Settings values, calls LogOff or ClearRequestData, and then checks which values went
 * back to empty, zero or false and which were kept. Between them, the two tests show that logging
 * off forgets the user and the booking, while clearing request data forgets only the booking
 * choices.
 */
using System;
using AppClient.Helpers;
using Xunit;

namespace AppClient002.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void LogOffForgetsTheUserButKeepsTheDeviceTokenAndRelaunch()
        {
            Settings.IsLoggedIn = true;
            Settings.ClientId = "u1";
            Settings.UserName = "Ana";
            Settings.CarId = "c1";
            Settings.Latitude = -33.4;
            Settings.OrderId = "o1";
            Settings.DeviceToken = "tok";
            Settings.Relaunch = 6;

            // LogOff resets the user, car, location and order values to "", 0 or false, but keeps
            // the device token and the relaunch count.
            Settings.LogOff();

            Assert.False(Settings.IsLoggedIn);
            Assert.Equal("", Settings.ClientId);
            Assert.Equal("", Settings.UserName);
            Assert.Equal("", Settings.CarId);
            Assert.Equal(0d, Settings.Latitude);
            Assert.Equal("", Settings.OrderId);
            Assert.Equal("tok", Settings.DeviceToken);
            Assert.Equal(6, Settings.Relaunch);
        }

        [Fact]
        public void ClearRequestDataForgetsTheBookingOnly()
        {
            Settings.ClientId = "u1";
            Settings.CarId = "c1";
            Settings.Direction = "Av. X 1, Santiago";
            Settings.OrderId = "o1";
            Settings.ServiceId = "s1";
            Settings.PriceNumber = 15000;
            Settings.Extra = true;
            Settings.SendNow = true;
            Settings.WashTime = new DateTime(2026, 3, 2, 10, 0, 0);
            Settings.WashTimeBlock = "10:00 a 10:30";
            Settings.VehicleObs = "llantas";

            // ClearRequestData resets only the service, price, extra, send-now, wash time, time
            // block and vehicle notes.
            Settings.ClearRequestData();

            Assert.Equal("", Settings.ServiceId);
            Assert.Equal(0L, Settings.PriceNumber);
            Assert.False(Settings.Extra);
            Assert.False(Settings.SendNow);
            Assert.Equal(default(DateTime), Settings.WashTime);
            Assert.Equal("", Settings.WashTimeBlock);
            Assert.Equal("", Settings.VehicleObs);
            // The client, car, address and order survive here, even though LogOff clears the
            // client, car and order.
            Assert.Equal("u1", Settings.ClientId);
            Assert.Equal("c1", Settings.CarId);
            Assert.Equal("Av. X 1, Santiago", Settings.Direction);
            Assert.Equal("o1", Settings.OrderId);
        }
    }
}
