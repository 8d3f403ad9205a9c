/*
 * Estimates the quality an encoder would reach when a set of movie items is burned to DVD or
 * Blu-ray. The constructor turns each movie item into a VideoEncoderInput. It also counts the
 * items by frame rate and aspect ratio to settle on one PAL flag and one 16:9 flag for the whole
 * disc, and keeps the menu theme and title text. The two quality methods hand all of this state to
 * one shared VideoEncoder. Dispose releases the inputs and leaves the list null.
 */
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.Profile;
using MovieStudio.Interop.Video;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace VideoConverter.Classes
{
    public class DiscQualityCalculator
    {                
        /// <summary>
        /// One input per movie item, in the collection's order; filled once in the constructor and
        /// passed whole to every quality query.
        /// </summary>
        List<VideoEncoderInput> encoderInputs;
        /// <summary>
        /// Vote counters for the disc-wide format: each item adds one to exactly one counter of the
        /// PAL pair and one of the 16:9 pair.
        /// </summary>
        private int nPalTrue = 0; 
        private int nPalFalse = 0;
        private int nIs169True = 0;
        private int nIs169False = 0;
        /// <summary>
        /// Majority results of the votes, set in the constructor and shared by both quality
        /// methods; the Blu-ray query uses only bIsPal.
        /// </summary>
        private bool bIsPal = false;
        private bool bIs169 = false;

        private string titleMenu = String.Empty;

        /// <summary>
        /// Stays null when no menu theme is given, and is passed to the encoder as it is.
        /// </summary>
        private Peru.Uri themeUri;
        private VideoEncoder encoder;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="movieItems"></param>
        public DiscQualityCalculator(ObservableCollection<MovieItem> movieItems, ThemeItem menuTheme, String titleMenuTheme)
        {            
            this.titleMenu = titleMenuTheme;

            this.encoder = new VideoEncoder();

            // copy the items' data into a list of encoder inputs
            this.encoderInputs = new List<VideoEncoderInput>();
            foreach (MovieItem item in movieItems)
            {
                // fill the data for the encoder input
                VideoEncoderInput encoderInput = new VideoEncoderInput();
                // Each input carries a single item data built from the source URI and duration,
                // plus the item's rotation in radians.
                VideoItemData itemData = new VideoItemData();
                itemData.Init(item.SourceUri, item.Duration);
                itemData.RotationAngleRadian = item.Rotation;
                encoderInput.addItemData(itemData);
                
                encoderInput.Title = item.Label;                    
                
                this.encoderInputs.Add(encoderInput);
            
                // An item counts as PAL only when its frame rate is stored as numerator 1 and
                // denominator 25; any other pair, 25/1 included, counts against PAL.
                if ((item.FrameRateNum == 1) && (item.FrameRateDen == 25))
                {
                    this.nPalTrue++;
                }
                else
                {
                    this.nPalFalse++;
                }
                if (item.Is169)
                {
                    this.nIs169True++;
                }
                else
                {
                    this.nIs169False++;
                }                
            }

            // Ties favour PAL and 16:9 because of >=, so an empty collection gives true for both;
            // e.g. 2 PAL against 2 other items yields PAL, while 1 against 2 yields non-PAL.
            if ( this.nPalTrue >= this.nPalFalse )
            {
                this.bIsPal = true;
            }
            if ( this.nIs169True >= this.nIs169False )
            {
                this.bIs169 = true;
            }                        

            if (menuTheme != null)
            {
                this.themeUri = menuTheme.ThemeUri;
            }            
        }                       

        /// <summary>
        /// Disposes every encoder input and drops the list; the VideoEncoder is left as it is, and
        /// a second call throws on the null list.
        /// </summary>
        public void Dispose()
        {
            foreach (VideoEncoderInput vc in this.encoderInputs)
            {
                vc.Dispose();
            }
            this.encoderInputs = null;
        }

        /// <summary>
        /// Get the quality/bitrate of VCAPI filter
        /// </summary>
        /// <param name="mediumSize">DVD_SIZE_4_7, DVD_SIZE_8_5</param>
        /// <returns></returns>
        public double GetDVDQuality(VideoEncoder.DVDMediaSize mediumSize)
        {
            // The profile base URI is read from the Moviestudio instance at call time, so each
            // query uses its current value.
            return this.encoder.GetDVDQuality(this.encoderInputs, Moviestudio.Instance.ProfileBaseURI, this.themeUri, this.titleMenu, this.bIsPal, this.bIs169, mediumSize);
        }
        
        /// <summary>
        /// Get the quality/bitrate of VCAPI filter
        /// </summary>
        /// <param name="bIs720"></param>
        /// <returns></returns>
        public double GetBlurayQuality(bool bIs720)
        {
            // The medium is always the 25 GB size and the 720 choice comes from the caller; the
            // disc's 16:9 vote is not part of this call.
            return this.encoder.GetBlurayQuality(this.encoderInputs, Moviestudio.Instance.ProfileBaseURI, this.themeUri, this.titleMenu, this.bIsPal, bIs720, VideoEncoder.BlurayMediaSize.BD_SIZE_25_0);
        }
    }
}
