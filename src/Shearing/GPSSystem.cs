/*
 * Singleton that keeps the last known longitude and latitude, fed by AndroidHelper's location
 * event. Every five seconds of frame time it checks which zone the position falls in, raises
 * OnGPSChange and, when logged in, reports the position to the server with the current zone id.
 * Its state moves from NOT_READY to LOADING in Initial and to READY at the first nonzero fix.
 * Callbacks given to WaitForGPS before then are held and run together at that moment. Both events
 * start with an empty handler, so they can be raised without a null check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using SimpleJson;

namespace Shearing
{
    public class GPSSystem : IGameSystem
    {
        public event Action<Vector2> OnGPSChange = (a) => { };

        public event Action<string> OnZoneChanged = (a) => { };

        private static GPSSystem _instance;

        private float latitude, longitude;
        private float timer;

        private GPSState gpsState = GPSState.NOT_READY;

        private List<Action<GPSState>> OnGPSReadys = new List<Action<GPSState>>();

        private GPSSystem() { }

        public static GPSSystem Instance()
        {
            if (_instance == null)
            {
                _instance = new GPSSystem();
            }
            return _instance;
        }

        public Vector2 Location
        {
            get { return new Vector2(longitude, latitude); }
        }

        public override void Initial()
        {
            // Starting at 5 makes the first Update fire at once, since 5 plus any positive
            // deltaTime is over the threshold.
            timer = 5;
            StartGPS();
        }

        public override void Update()
        {

            timer += Time.deltaTime;

            // With a deltaTime of 0.02 the timer passes 5 after about 250 frames. It is reset to 0
            // rather than reduced by 5, so leftover time is dropped.
            if (timer > 5f)
            {
                GPS();
                timer = 0;
            }
        }

        public override void Release()
        {
            StopGPS();
        }

        private void StartGPS()
        {
            gpsState = GPSState.LOADING;
            AndroidHelper.OnLocationResult += UpdateLocation;
        }

        private void UpdateLocation(string lonlat)
        {
            Debug.Log("Unity 收到Android GPS数据" + lonlat);
            // The string is split on commas and its numbers, written with a dot, are parsed with the
            // invariant culture; a missing part or bad number throws here.
            float lon = float.Parse(lonlat.Split(',')[0], CultureInfo.InvariantCulture);
            float lat = float.Parse(lonlat.Split(',')[1], CultureInfo.InvariantCulture);
            // A 0,0 pair is dropped, leaving the previous position and state as they were.
            if (lon == 0 && lat == 0)
                return;
            longitude = lon;
            latitude = lat;
            // Only the first accepted fix flips LOADING to READY and releases the waiters; later
            // fixes just move the position.
            if (gpsState == GPSState.LOADING)
            {
                gpsState = GPSState.READY;
                NotifyGPSEndLoading();
            }
        }

        private void GPSTest()
        {
            CheckZoneId();
            OnGPSChange(Location);

            if (GameInfo.Instance().HasLogined())
            {
                MessageManager.Instance().SendMessage(
                MessageType.GPS, (code, list) => { }, longitude.ToString(CultureInfo.InvariantCulture), latitude.ToString(CultureInfo.InvariantCulture), GameInfo.Instance().currentZoneId);

                if (!gpsState.Equals(GPSState.READY))
                {
                    gpsState = GPSState.READY;
                    NotifyGPSEndLoading();
                }
            }
        }

        private void GPS()
        {
            CheckZoneId();
            OnGPSChange(Location);

            if (GameInfo.Instance().HasLogined())
            {
                MessageManager.Instance().SendMessage(
                    MessageType.GPS, (code, list) => { }, longitude.ToString(CultureInfo.InvariantCulture), latitude.ToString(CultureInfo.InvariantCulture), GameInfo.Instance().currentZoneId);
            }
        }

        public void CheckZoneId()
        {
            String zoneIdCheck = Constant.ZoneMatch(longitude, latitude);
            GameInfo gameInfo = GameInfo.Instance();

            // The event is raised before the new id is stored, so its handlers still read the old
            // currentZoneId from GameInfo; while both ids are null it fires on every check.
            if (gameInfo.currentZoneId == null || !gameInfo.currentZoneId.Equals(zoneIdCheck))
            {
                OnZoneChanged(zoneIdCheck);
                gameInfo.currentZoneId = zoneIdCheck;
            }
        }

        /// <summary>
        /// NOT_READY also queues the callback, so a caller that arrives before Initial waits for
        /// the first fix.
        /// </summary>
        public void WaitForGPS(Action<GPSState> onResult)
        {
            if (gpsState.Equals(GPSState.LOADING) || gpsState.Equals(GPSState.NOT_READY))
            {
                OnGPSReadys.Add(onResult);
            }
            else { onResult(gpsState); }
        }

        private void NotifyGPSEndLoading()
        {
            foreach (var onGPSReady in OnGPSReadys)
            {
                onGPSReady(gpsState);
            }
            OnGPSReadys.Clear();
        }

        public void StopGPS()
        {
            AndroidHelper.OnLocationResult -= UpdateLocation;
        }

        public void ChangeGPS(float longitude, float latitude)
        {

        }
    }
}
