using System;
using Tao.Sdl;

namespace Talnetec.Video {
    /// <summary>
    /// a video adapter that uses Tao.Sdl.
    /// it does not work right with a full resolution screen to normal size. seems like a bug in tao
    /// </summary>
    public class VideoSdl : Video {
        public VideoSdl(){ //need fullram for videomode to work
            // SDL_Init must run before Init or Resize call SDL_SetVideoMode; SDL_Quit is left to
            // the finalizer, so the video system stays up as long as this object lives.
            Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
        }
        ~VideoSdl(){
            Sdl.SDL_Quit(); //kill video system
            Console.WriteLine("video destructor called");
        }
        
        public override void Init(){
            Console.WriteLine("video init called");
            // Double buffering is needed because Display shows the frame through
            // SDL_GL_SwapBuffers.
            int flags = (int)Sdl.SDL_OPENGL | (int)Sdl.SDL_DOUBLEBUF;
            if(FullScreen){ //fullscreen
                flags |= (int)Sdl.SDL_FULLSCREEN;
            }
            //set the video mode to the current resolution, second flagset (fullscreen)
            Sdl.SDL_SetVideoMode(Width, Height, 0, flags);
            Sdl.SDL_ShowCursor(0); //hide cursor
        }

        protected override void setTitle(string title){
            Sdl.SDL_WM_SetCaption(title, null);
        }
        public override void Resize(int width, int height){
            int flags = (int)Sdl.SDL_OPENGL | (int)Sdl.SDL_DOUBLEBUF;
            if(FullScreen){ //fullscreen
                flags |= (int)Sdl.SDL_FULLSCREEN;
            }
            //reset sdl opengl attributes, since it insists on working in different colors on different screens ><
            Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_ALPHA_SIZE, 8);
            // SDL_SetVideoMode recreates the OpenGL surface, so the alpha attribute is set first
            // so that the new surface gets it.
            Sdl.SDL_SetVideoMode(width, height, 0, flags);
            Sdl.SDL_ShowCursor(0);
            base.Resize(width, height);
        }
        
        public override void Display(){
            CheckOpenGlErrors();
            updateTimes();
            if(showFpsGraph){
                drawGraph();
            }
            // Buttons only holds the value built for the last button event in this batch.
            Mouse.MouseButtons Buttons = 0;
            Sdl.SDL_Event Event;
            // Every pending event is drained each frame, so the frame rate sets how often input is
            // seen.
            while(Sdl.SDL_PollEvent(out Event) != 0){
                switch(Event.type){
                    case Sdl.SDL_QUIT:
                        Console.WriteLine("user wants to escape");
                        Quit = true;
                        break;
                    case Sdl.SDL_VIDEORESIZE:
                        Console.WriteLine("user wants to resize");
                        Resize(Event.resize.w, Event.resize.h);
                        break;
                    case Sdl.SDL_KEYDOWN:
                        if(Event.key.keysym.sym == Sdl.SDLK_ESCAPE){
                            Quit = true;
                        }
                        KeyBoard.KeyPressed((char)Event.key.keysym.sym);
                        break;
                    case Sdl.SDL_MOUSEMOTION:
                        // SDL reports y from the top of the window, so it is flipped to Height - y
                        // to match OpenGL's bottom-left origin, e.g. y=10 in a 600 high window
                        // gives 590; the relative y turns with it.
                        Mouse.MouseMovementEvent(this, new Mouse.MouseMovementEventArgs(Event.motion.x, Height - Event.motion.y, Event.motion.xrel, -Event.motion.yrel));
                        break;
                    case Sdl.SDL_MOUSEBUTTONDOWN:
                        // SDL numbers its buttons (left 1, middle 2, right 3); they are not bits.
                        Buttons = 0;
                        if(Event.button.button == Sdl.SDL_BUTTON_LEFT){
                            Buttons |= Mouse.MouseButtons.Left;
                        }
                        if(Event.button.button == Sdl.SDL_BUTTON_MIDDLE){
                            Buttons |= Mouse.MouseButtons.Middle;
                        }
                        if(Event.button.button == Sdl.SDL_BUTTON_RIGHT){
                            Buttons |= Mouse.MouseButtons.Right;
                        }
                        Mouse.MouseButtonDownEvent(this, new Mouse.MouseButtonEventArgs(Buttons));
                        break;
                    case Sdl.SDL_MOUSEBUTTONUP:
                        Buttons = 0;
                        if(Event.button.button == Sdl.SDL_BUTTON_LEFT){
                            Buttons |= Mouse.MouseButtons.Left;
                        }
                        if(Event.button.button == Sdl.SDL_BUTTON_MIDDLE){
                            Buttons |= Mouse.MouseButtons.Middle;
                        }
                        if(Event.button.button == Sdl.SDL_BUTTON_RIGHT){
                            Buttons |= Mouse.MouseButtons.Right;
                        }
                        Mouse.MouseButtonUpEvent(this, new Mouse.MouseButtonEventArgs(Buttons) { Up = true });
                        break;
                    default:
                        break;
                }
            }
            // The frame is flushed and swapped only after every queued event has been handled, so
            // input from this frame goes into the next drawn frame.
            Tao.OpenGl.Gl.glFlush();
            Sdl.SDL_GL_SwapBuffers();
        }
    }
}
