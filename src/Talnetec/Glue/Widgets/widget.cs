/*
 * Builds a tree of rectangular widgets where each Position is relative to its parent, and walks
 * that tree for drawing, input and visibility. Screen position is the sum of Positions up the
 * parent chain; Render translates by the parent's screen position and draws the widget's area as a
 * background quad and border lines. Mouse events descend with the position shifted into each
 * child's frame, and input calls stop at hidden widgets. Subclasses hook layout through OnResize
 * and OnWidgetAdd, and a time-based fade blends two colors after FadeOutStart.
 */
using System;
using System.Collections.Generic;

using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Glue.Widgets
{
	public class Widget
	{
		protected Widget parent;
		public string Name;
		/// <summary>
		/// Recursive sum up the parent chain: a parent at (10, 20) holding a child at Position (5,
		/// 5) gives the child (15, 25).
		/// </summary>
		public Vec2 ScreenPosition
		{
			get
			{
				Vec2 sp = Position;
				if ( parent != null ) {
					sp += parent.ScreenPosition;
				}
				return sp;
			}
		}
		public Vec2 Position = new Vec2();	// position relative to parent
		private Vec2 size = new Vec2();
		/// <summary>
		/// The setter calls OnResize on every assignment, even when the value is unchanged.
		/// </summary>
		public Vec2 Size { 
			get {
				return size;
			} set {
				size = value;
				OnResize();
			}
		}
		/// <summary>
		/// The widget's rectangle in its parent's coordinates, which Render draws after translating
		/// to the parent's screen position.
		/// </summary>
		public Rect ParentArea {
			get {
				Vec2 pos = Position;
				return new Rect( pos, pos + Size );
			}
		}
		public Rect LocalArea {
			get {
				return new Rect(0, 0, Size.X, Size.Y);
			}
		}
		public BaseStyle Style = new BaseStyle();
		public float Zindex;
		public bool DrawBackground;
		public bool DrawBorder;

		/// <summary>
		/// Starts false, so a new widget is not collected, rendered or given input until shown.
		/// </summary>
		private bool visible;

		protected List<Widget> children = new List<Widget>();
		protected DateTime fadeOutStart = new DateTime(0);
		
		/// <summary>
		/// Shared by all widget types, so numbers keep rising across classes; the first widget
		/// built is named after its full type name followed by 0.
		/// </summary>
		private static int unnamedCounter=0;

		//====================================================================
		//	Constructor stuff
		//====================================================================
		public Widget ()
		{
			Name = GetType().ToString() + unnamedCounter;
			++unnamedCounter;
		}
		/// <summary>
		/// this() runs first, so Name is already set when the parent's AddChild and OnWidgetAdd see
		/// the widget.
		/// </summary>
		public Widget( Widget parent ) : this()
		{
			parent.AddChild( this );
		}

		//====================================================================
		//	Children stuff
		//====================================================================
		public virtual void AddChild( Widget widget ) {
			// No check for duplicates or for an existing parent: the widget is appended and its
			// parent field overwritten.
			children.Add( widget );
			widget.parent = this;
			OnWidgetAdd( widget );
		}

		public virtual void RemoveChild( Widget widget ) {
			// Removing a widget that is not a child does nothing, and no removal counterpart of
			// OnWidgetAdd is called.
			int idx = children.IndexOf( widget );
			if ( idx != -1 ) {
				children.RemoveAt( idx );
				widget.parent = null;
			}
		}

		public void Walk() {
			walk(0);
		}

		private void walk( int depth ) {
			for ( int ii = 0; ii < depth; ++ii ) {
				Console.Write( "." );
			}
			Console.WriteLine( this );
			foreach ( Widget child in children ) {
				child.walk( depth + 1 );
			}
		}

		public void Collect( List<Widget> list ) {
			if ( Visible ) {
				list.Add( this );
			}
			// Children are visited even when this widget is hidden; the order is pre-order, so
			// parents are drawn before their children.
			foreach ( Widget child in children ) {
				child.Collect( list );
			}
		}

		//====================================================================
		//	Rendering stuff
		//====================================================================
		public virtual void Render() {
			if ( !Visible ) return;
			Gl.glPushMatrix();
			if ( parent != null ) {
				// After this translation, drawing ParentArea places the widget at the parent's
				// screen position plus its own Position.
				Gl.glTranslatef( parent.ScreenPosition.X, parent.ScreenPosition.Y, 0 );
			}
			RenderBackground();
			RenderBorder();
			Gl.glPopMatrix();
		}

		//====================================================================
		//	Misc stuff
		//====================================================================
		public override string ToString()
		{
			return Name+" Pos["+Position+"] size["+size+"]";
		}

		/// <summary> For overriding to handle resizes (e.g. layout managers) </summary>
		public virtual void OnResize() {}

		//====================================================================
		//	Events / Input stuff
		//====================================================================
		/// <summary> pos in clip coords, not screen coords. Also not offset by own position </summary>
		public virtual void OnMouseMove( Vec2 pos, MouseButtonState state ) {
			if ( !Visible ) return;
			foreach ( Widget child in children ) {
				// Each level subtracts the child's Position: a root given (100, 50) passes (70,
				// 30) to a child at (30, 20).
				child.OnMouseMove( pos - child.Position, state );
			}
		}
		/// <summary> pos in clip coords, not screen coords. Also not offset by own position </summary>
		public virtual void OnMouseButtonDown( Vec2 pos, MouseButtonState state ) {
			if ( !Visible ) return;
			foreach ( Widget child in children ) {
				child.OnMouseButtonDown( pos - child.Position, state );
			}
		}
		/// <summary> pos in clip coords, not screen coords. Also not offset by own position </summary>
		public virtual void OnMouseButtonUp( Vec2 pos, MouseButtonState state ) {
			if ( !Visible ) return;
			foreach ( Widget child in children ) {
				child.OnMouseButtonUp( pos - child.Position, state );
			}
		}
		public virtual void OnKey( KeyState state ) {
			if ( !Visible ) return;
			foreach ( Widget child in children ) {
				// Every visible child receives every key, with no notion of focus.
				child.OnKey( state );
			}
		}

		/// <summary> for overriding, and gets called when a widget is added (e.g. for box layout) </summary>
		public virtual void OnWidgetAdd( Widget widget ) {}

		//====================================================================
		//	Rendering stuff
		//====================================================================
		public virtual void RenderBackground()
		{
			if ( !DrawBackground ) return;
			Gl.glColor4fv( Style.BackgroundColor.Array() );
			ParentArea.glDrawQuad();
		}

		public virtual void RenderBorder()
		{
			if ( !DrawBorder ) return;
			Gl.glColor4fv( Style.BorderColor.Array() );
			ParentArea.glDrawLines();
		}

		//====================================================================
		//	Visibility stuffs
		//====================================================================
		public void Show() {
			this.Visible = true;
		}
		public void Hide() {
			this.Visible = false;
		}
		public void ToggleVisible() {
			this.Visible = !this.Visible;
		}

		//====================================================================
		//	FadeOut stuff
		//====================================================================
		public void FadeOutStart() {
			// Until this is first called, fadeOutStart is DateTime(0), so IsFadingOut stays false.
			fadeOutStart = System.DateTime.Now;
		}
		public Vec4 FadeOutColor() {
			return FadeOutColor( Style.BorderColorLight, Style.BorderColorDark );
		}
		public Vec4 FadeOutColor( Vec4 from, Vec4 to ) {
			TimeSpan secs = DateTime.Now - fadeOutStart;
			float milliSeconds = (float)secs.TotalMilliseconds;
			Vec4 color = to;
			if ( IsFadingOut ) {
				// f falls from 1 to 0 over FadeOutDuration milliseconds: with a duration of 500
				// and 125 elapsed, f is 0.75, giving 75% of from plus 25% of to. When not fading,
				// to is returned unchanged.
				float f = ( Style.FadeOutDuration - milliSeconds ) / Style.FadeOutDuration;
				color = from * f + to * (1.0f-f);
			}
			return color;
		}
		public bool IsFadingOut {
			get {
				return (DateTime.Now - fadeOutStart).TotalMilliseconds < Style.FadeOutDuration;
			}
		}

		protected void dummyHandler( object sender, EventArgs args ) {}
		
		public bool Visible
		{
			get { return visible; }
			set { 
				visible = value;
				// Overwrites every descendant's visibility, so showing a parent also shows
				// children that were hidden.
				foreach ( Widget child in children ) {
					child.Visible = value;
				}
			}
		}
	}
}
