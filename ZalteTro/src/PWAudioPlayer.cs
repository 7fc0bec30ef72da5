/*
 * Plays the audio samples carried in USPWImage and USPWExImage objects through one set of output
 * players, one player per sample rate. PutPWImage reads the rate, Start creates a player the first
 * time a rate appears, and PlayPWAudio plays the samples only after EnablePlayer(true). Before
 * playing, it clears queued audio on players of other rates, so only the current rate is heard.
 * Dispose clears and disposes every player and empties the table.
 */
using Oraycn.MPlayer;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalteTro.ZalteTro
{
    /**
     * PWAudio player: driving audio of US data from NT
     */
    public class PWAudioPlayer :IDisposable
    {
        protected static int FIRST_BUFFER_LENGTH = 1000 * 4;
        protected static int AUDIO_BUFFER_LENGTH = 8 * 4096;
        protected static PWAudioPlayer instance = null;

        protected bool playerEnabled = false;
        protected int audioBufferLen = 0;
        protected bool isAlreadyStarted = false;


        // 取单实例
        public static PWAudioPlayer GetInstance()
        {
            if (instance == null) instance = new PWAudioPlayer();
            return instance;
        }
        
        protected PWAudioPlayer() 
        {
             
        }
        
        readonly object mylock = new object();
        MemoryStream stream = new MemoryStream();
        /// <summary>
        /// Static, so all instances share these players, keyed by sample rate.
        /// </summary>
        static Dictionary<int,IAudioPlayer> audioPlayers = new Dictionary<int, IAudioPlayer>();
        protected int multiCopy = 1;

        BinaryWriter binaryWriter = null;
        protected int sampleRate = 0;
        protected int playerSampleRate = 0;
        protected short[] prevAudio = new short[8];

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected void Start(object pwImage,int rate)
        {
            try
            {
                if (rate > 0)
                {
                    if (!audioPlayers.ContainsKey(rate))
                    {
                        var player = PlayerFactory.CreateAudioPlayer(AudioOutType.AODirectSound, rate, 2, 16, 1);
                        audioPlayers.Add(rate, player);
                    }
                    PlayPWAudio(pwImage, rate);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Release()
        {
        }

        ~PWAudioPlayer()
        {
        }

        public void PutPWImage(USPWImage pwImage)
        {
            int rate = pwImage.rawPW.audioSampleRate;
            Start(pwImage, rate);
        }
        public void PutPWImage(USPWExImage pwImage)
        {
            int rate = pwImage.rawPW.audioSampleRate;
            Start(pwImage,rate);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void PlayPWAudio(object state, int rate)
        {            
            if (state is USPWExImage)
            {
                USPWExImage pwImage = (USPWExImage)state;

                if (audioPlayers[rate] != null)
                {
                    try
                    {
                        if (playerEnabled)
                        {
                            foreach (var item in audioPlayers)
                            {
                                // Clearing the queues of other rates keeps audio queued at an
                                // earlier rate from playing over the new one after a rate change.
                                if (item.Key != rate)
                                {
                                    if (item.Value.FrameCountInQueue > 0)
                                        item.Value.Clear();
                                }
                            }
                            audioPlayers[rate].Play(pwImage.rawPW.pwAudioData);
                        }
                    }
                    catch (Exception)
                    {
                        audioPlayers[rate] = (PlayerFactory.CreateAudioPlayer(AudioOutType.AODirectSound, rate, 2, 16, 1));
                    }
                }
            }
            if (state is USPWImage)
            {
                USPWImage pwImage = (USPWImage)state;

                if (audioPlayers[rate] != null)
                {
                    try
                    {
                        if (playerEnabled)
                        {
                            foreach (var item in audioPlayers)
                            {
                                if (item.Key != rate)
                                {
                                    if (item.Value.FrameCountInQueue > 0)
                                        item.Value.Clear();
                                }
                            }
                            audioPlayers[rate].Play(pwImage.rawPW.pwAudioData);
                        }
                    }
                    catch (Exception)
                    {
                        audioPlayers[rate] = (PlayerFactory.CreateAudioPlayer(AudioOutType.AODirectSound, rate, 2, 16, 1));
                    }
                }
            }
        }

        /// <summary>
        /// While the player is disabled, images are still accepted and players for new rates are
        /// still created, but nothing is played.
        /// </summary>
        public void EnablePlayer(Boolean enable)
        {
            if (enable == false)
            {
                Release();
            }

            playerEnabled = enable;
        }
        
        /// <summary>
        /// The shared table is emptied, so the next image creates a fresh player for its rate.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (var item in audioPlayers)
                {
                    item.Value.Clear();
                    ((IDisposable)item.Value).Dispose();
                }
                audioPlayers.Clear();
            }
            catch (Exception)
            {
            }
        }

    }
}
