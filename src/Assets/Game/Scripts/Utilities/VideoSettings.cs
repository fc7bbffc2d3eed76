/*
 * Before the first scene loads, builds a list of screen sizes from `Screen.resolutions`, with one
 * refresh rate per size, sorted by width and then by height in descending order, and caps the
 * frame rate at 30. `SetResolution` applies an entry by its index and raises `ResolutionChanged`,
 * and `FindIndex` maps a width and height to that index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.Utilities
{
    public static class VideoSettings
    {
        private static List<Resolution> _resolutions;
        public static IReadOnlyList<Resolution> Resolutions => _resolutions;
        
        public static event System.Action<int, int> ResolutionChanged;

        /// <summary>
        /// Returns the position of the first entry with this exact size, or -1 when the size is not
        /// in the list.
        /// </summary>
        public static int FindIndex(int width, int height)
        {
            for (int i = 0; i < _resolutions.Count; i++)
            {
                if (_resolutions[i].width == width && _resolutions[i].height == height)
                {
                    return i;
                }
            }
            
            return -1;
        }

        public static void SetResolution(int idx)
        {
            // An index outside the list, or a list that has not been built yet, is ignored without
            // raising the event.
            if (_resolutions == null || idx < 0 || idx > _resolutions.Count - 1)
            {
                return;
            }

            Resolution resolution = _resolutions[idx];
            // Keeps the current fullscreen setting and applies the refresh rate chosen for this
            // size.
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen, resolution.refreshRate);
            
            ResolutionChanged?.Invoke(resolution.width, resolution.height);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void OnBeforeSceneLoadRuntimeMethod()
        {
            _resolutions = SelectResolutions(Screen.resolutions);
            Application.targetFrameRate = 30;
        }

        private static List<Resolution> SelectResolutions(Resolution[] resolutions)
        {
            List<Resolution> selection = new(resolutions.Length);
            Dictionary<int, List<Resolution>> groups = new(resolutions.Length);

            // Group resolutions by width and height; entries in one group differ in refresh rate only
            for (int i = 0; i < resolutions.Length; i++)
            {
                // The key packs the size into one number, such as 1920x1080 giving 19201080; it
                // keeps each size distinct only while the height is below 10 000.
                int hash = resolutions[i].width * 10_000 + resolutions[i].height;
                if (!groups.ContainsKey(hash))
                {
                    groups[hash] = new List<Resolution>();
                }

                groups[hash].Add(resolutions[i]);
            }

            // Select one resolution from each group, preferring 60 Hz, then the lowest rate above 60 Hz, then the highest rate
            foreach (var keyValuePair in groups)
            {
                List<Resolution> values = keyValuePair.Value;
                if (values.Count < 2)
                {
                    if (values.Count == 1)
                    {
                        AddSort(selection, values[0]);
                    }

                    continue;
                }
                
                // For example, a group with rates [59, 60, 144] yields 60, [75, 144] yields 75,
                // and [50, 59] yields 59.
                int bestIndex = -1;
                for (int i = 0; bestIndex == -1 && i < values.Count; i++)
                {
                    if (values[i].refreshRate == 60)
                    {
                        bestIndex = i;
                    }
                }
                
                if (bestIndex == -1)
                {
                    int minHz = int.MaxValue;
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i].refreshRate > 60 && values[i].refreshRate < minHz)
                        {
                            minHz = values[i].refreshRate;
                            bestIndex = i;
                        }
                    }
                }

                if (bestIndex == -1)
                {
                    int maxHz = -1;
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (values[i].refreshRate > maxHz)
                        {
                            maxHz = values[i].refreshRate;
                            bestIndex = i;
                        }
                    }
                }
                
                Resolution resolution = bestIndex > -1 ? values[bestIndex] : values[0];
                AddSort(selection, resolution);
            }

            return selection;
        }

        /// <summary>
        /// Inserts before the first entry with a smaller key, so larger sizes come first; for
        /// example, 2560x1440 lands before 1920x1080.
        /// </summary>
        private static void AddSort(List<Resolution> selection, Resolution resolution)
        {
            if (selection.Count == 0)
            {
                selection.Add(resolution);
                return;
            }
            
            int hash = resolution.width * 10_000 + resolution.height;
            for (int i = 0; i < selection.Count; i++)
            {
                int curHash = selection[i].width * 10_000 + selection[i].height;
                if (hash > curHash)
                {
                    selection.Insert(i, resolution);
                    return;
                }
            }   
            
            selection.Add(resolution);
        }
    }
}
