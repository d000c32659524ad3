/*
 * Picks a screen resolution when the game enters or leaves fullscreen, remembers the windowed size
 * and window position, and letterboxes Camera.main to whichever of 16:9 or 16:10 is nearer. Nearly
 * all state is static, so it is shared by every instance and persists across scene loads; only the
 * first-frame flag belongs to the instance, and Init sets it. Each call reacts first to a
 * fullscreen change, then to the window position, then to any size change. It logs one message
 * only for frames where something happened.
 */
using UnityEngine;

public class ResolutionHandler
{
    // Local constants
    const float aspect_16_9 = 16f / 9f;
    const float aspect_16_10 = 16f / 10f;
    
    // Local state
    static bool isFullScreen = false;
    static int width = -1;
    static int height = -1;
    static int widthWindowed = -1;
    static int heightWindowed = -1;
    /// <summary>
    /// Rendered frame on which the window last left fullscreen, or -1; HandleWindowPos restores the
    /// saved position one frame after it.
    /// </summary>
    static int becameWindowedFrame = -1;
    static int posXWindowed = -1;
    static int posYWindowed = -1;
    static WindowPosUtility.Handle windowHandle;
    bool firstFrameAfterSceneLoad = false;
    

    public void Init() {
        firstFrameAfterSceneLoad = true;
        windowHandle = WindowPosUtility.GetHandle();
    }
    
    // This function needs to get called once every frame
    public void HandleWindowResize()
    {        
        string debugInfo = string.Empty;

        int renderedFrameCount = Time.renderedFrameCount;

        // Also true on the first call when the game starts fullscreen, because isFullScreen starts
        // false.
        if (isFullScreen != Screen.fullScreen)
        {
            isFullScreen = Screen.fullScreen;

            Resolution[] allResolutions = Screen.resolutions;
            // The native resolution is taken as the last entry of the list.
            Resolution nativeResolution = allResolutions[allResolutions.Length - 1];
            float nativeAspectRatio = (float)nativeResolution.width / nativeResolution.height;

            // Entering fullscreen
            if (isFullScreen) {
                becameWindowedFrame = -1;

                debugInfo += "\n - Fullscreen detected (first launch or previously windowed)";
                debugInfo += "\n - Supported resolutions: ";
                for (int i = 0, l = allResolutions.Length; i < l; i++) {
                    Resolution r = allResolutions[i];
                    debugInfo += string.Format("{0}x{1} ", r.width, r.height);
                }
                debugInfo += string.Format("\n - Native screen resolution: {0}x{1}, aspect ratio: {2}",
                    nativeResolution.width, nativeResolution.height, nativeAspectRatio);

                // Within 0.05 of 16:9 (about 1.778) or 16:10 (1.6), the width is capped at 1920:
                // 2560x1440 becomes 1920x1080, while 3440x1440, at about 2.39, stays native.
                if (Mathf.Abs(nativeAspectRatio - aspect_16_9) < 0.05f) {
                    debugInfo += "\n - Setting 16:9 resolution!";
                    if(nativeResolution.width > 1920)
                        Screen.SetResolution(1920, 1080, true);
                    else
                        Screen.SetResolution(nativeResolution.width, nativeResolution.height, true);
                }
                else if (Mathf.Abs(nativeAspectRatio - aspect_16_10) < 0.05f) {
                    debugInfo += "\n - Setting 16:10 resolution!";
                    if (nativeResolution.width > 1920)
                        Screen.SetResolution(1920, 1200, true);
                    else
                        Screen.SetResolution(nativeResolution.width, nativeResolution.height, true);
                }
                else {
                    debugInfo += "\n - Not 16:9 or 16:10, setting native resolution!";
                    Screen.SetResolution(nativeResolution.width, nativeResolution.height, true);
                }
            }
            // Leaving fullscreen
            else {
                becameWindowedFrame = renderedFrameCount;

                debugInfo += string.Format("\n - Switching to last windowed resolution {0}x{1}", widthWindowed, heightWindowed);

                // The -1 start values fail this test, so the first switch to windowed uses the
                // fallback size.
                if (widthWindowed > 10 && heightWindowed > 10) {
                    Screen.SetResolution(widthWindowed, heightWindowed, false);
                }
                else {
                    // First time
                    int fallbackHeight = (int)(nativeResolution.height * 0.7f);
                    // The fallback height is 70% of native and the width keeps the native aspect:
                    // 1920x1080 gives 756 high and 1344 wide.
                    int fallbackWidth = (int)(fallbackHeight * nativeAspectRatio);
                    Screen.SetResolution(fallbackWidth, fallbackHeight, false);
                }
            }
        }

        HandleWindowPos(ref debugInfo, renderedFrameCount);

        // SetResolution takes effect after the frame ends, so the new size is picked up here on a
        // later call.
        if(firstFrameAfterSceneLoad || width != Screen.width || height != Screen.height) {
            if (firstFrameAfterSceneLoad) {
                debugInfo += string.Format("\n - New scene loaded, resolution: {0}x{1}", Screen.width, Screen.height);
            } else {
                debugInfo += string.Format("\n - Resolution change: {0}x{1} -> {2}x{3}", width, height, Screen.width, Screen.height);
            }

            height = Screen.height;
            width = Screen.width;
            firstFrameAfterSceneLoad = false;
            // Only windowed sizes are remembered, for the next return from fullscreen.
            if (!isFullScreen) {
                widthWindowed = width;
                heightWindowed = height;
            }
            UpdateCameraDrawRect();
        }

        if(debugInfo != string.Empty) {
            Debug.LogFormat("ResolutionHandler (frame {1}):{0}", debugInfo, renderedFrameCount);
        }
    }

    static void UpdateCameraDrawRect() {
        float aspectRatio = (float)width / height;

        float closestAspect = -1f;
        float absDiffFromAspect9 = Mathf.Abs(aspectRatio - aspect_16_9);
        float absDiffFromAspect10 = Mathf.Abs(aspectRatio - aspect_16_10);

        if (absDiffFromAspect9 < absDiffFromAspect10) {
            closestAspect = aspect_16_9;
        }
        else {
            closestAspect = aspect_16_10;
        }

        Rect rect;
        Camera camera = Camera.main;
        if (aspectRatio > closestAspect) {
            // Vertical black bars
            float viewWidth = closestAspect / aspectRatio;
            float extend = (1f - viewWidth) * 0.5f;
            rect = new Rect(extend, 0, viewWidth, 1);
        }
        else if (aspectRatio < closestAspect) {
            // Horizontal black bars
            float viewHeight = aspectRatio / closestAspect;
            float extend = (1f - viewHeight) * 0.5f;
            rect = new Rect(0, extend, 1, viewHeight);
        }
        else {
            rect = new Rect(0, 0, 1, 1);
        }
        camera.rect = rect;
    }


    static void HandleWindowPos(ref string debugInfo, int renderedFrameCount)
    {
        if(!Screen.fullScreen) {
            // Counting from becameWindowedFrame, frame 1 restores the saved position and later
            // frames record where the window now is, so the saved value is where the window last
            // sat before going fullscreen.
            int framesSinceWindowed = renderedFrameCount - becameWindowedFrame;

            if (framesSinceWindowed == 1) {
                WindowPosUtility.SetPosition(windowHandle, posXWindowed, posYWindowed);
                debugInfo += string.Format("\n - Setting last window pos: ({0},{1})", posXWindowed, posYWindowed);
            }

            if (framesSinceWindowed > 1) {
                int posX, posY;
                WindowPosUtility.GetPosition(windowHandle, out posX, out posY);

                if (posX != posXWindowed || posY != posYWindowed) {
                    debugInfo += string.Format("\n - Window position change: ({0}x{1}) -> ({2},{3})",
                        posX, posY, posXWindowed, posYWindowed);
                    posXWindowed = posX;
                    posYWindowed = posY;
                }
            }

        }
    }
}
