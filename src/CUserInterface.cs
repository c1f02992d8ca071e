/*
 * Connects the in-game user interface menu to the world. Activate fetches the shared menu from the
 * menu system, hooks its cursor-highlight veto, and sets ability counts and scroll buttons from
 * where the camera sits in the level. Each Update turns the menu's scroll direction into
 * whole-pixel camera moves and pauses the world while scrolling, while a menu is open, while the
 * cursor is enabled or while pause is set. A mouse press maps the screen point into the world,
 * picks one caveman there by a fixed preference order, assigns the selected ability and lowers its
 * count. The same pick decides whether the cursor highlights. Activate must run before Update,
 * AddAbility and the other menu-using methods, because userInterfaceMenu is null until then and
 * Deactivate sets it back to null.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using hssNET;
using Cavemen.Engine;

namespace Cavemen
{
  //////////////////////////////////////////////////////////////////////////
  public class CUserInterface : ISystem, IUpdate, IDisposable
  {
    //////////////////////////////////////////////////////////////////////
    private bool isActive = false;
    public bool IsActive
    {
      get
      {
        return isActive;
      }
    }
    /// <summary>
    /// Update multiplies this by dt. The starting value of 50 is replaced from the game config on
    /// every Activate.
    /// </summary>
    private float scrollSpeed = 50;

    /// <summary>
    /// Fraction of a pixel left over from earlier frames. For example, at speed 50 and dt 0.01 each
    /// frame adds 0.5: the first frame moves 0 and keeps 0.5, and the second reaches 1.0, moves 1
    /// and keeps 0.
    /// </summary>
    private float partialScroll = 0;
    //--------------------------------------------------------------------
    CUserInterfaceMenu userInterfaceMenu;
    //--------------------------------------------------------------------
    ArrayList tempCavemen = new ArrayList();
    /// <summary>
    /// Scratch lists that SelectCaveman refills on each call: the cavemen that can take the
    /// ability, and of those the ones with no active ability. tempCavemen above holds the hits from
    /// World.GetCavemen.
    /// </summary>
    ArrayList tempProcessedCavemenValid = new ArrayList();
    ArrayList tempProcessedCavemenValidFree = new ArrayList();

    //--------------------------------------------------------------------
    // Constructor.
    public CUserInterface()
    {
      userInterfaceMenu = null;
    }

    //////////////////////////////////////////////////////////////////////
    public void AddAbility( Caveman.Ability ability, int count )
    {
      // Adds to the menu's current count, so a negative count lowers it. The menu is null outside
      // Activate/Deactivate, so a call then throws.
      userInterfaceMenu.SetAbilityCount( ability,
        userInterfaceMenu.GetAbilityCount( ability ) + count );
    }

    //----------------------------------------------------------------------
    public void ForceUserUnpause()
    {
      userInterfaceMenu.ForceUserUnpause();
    }
    
    //////////////////////////////////////////////////////////////////////
    // Update the status info on the UI.
    public void UpdateStatus( int leftToSpawn, int freeInLevel, int saved, int totalToSave,
      int totalCavemen )
    {
      userInterfaceMenu.UpdateStatus( leftToSpawn, freeInLevel, saved, totalToSave, totalCavemen );
    }

    //////////////////////////////////////////////////////////////////////
    public void Activate()
    {
      // Check if the system is allready active.
      if ( isActive )
      {
        return;
      }

      // Read again on every activation, so a changed config value applies from the next activation
      // on.
      scrollSpeed = CGame.Instance.GameConfig.GameCameraScrollSpeed;

      //--------------------------
      if ( userInterfaceMenu == null )
      {
        // Get the tools menu from the menu system.
        userInterfaceMenu = CMenuSystem.Instance.GlobalMenuRegistry.UserInterfaceMenuInstance;

        // Install hooks.
        userInterfaceMenu.VetoCursorHighlight += new CUserInterfaceMenu.VetoCursorHighlightHandler( OnVetoCursorHighlight );
      }
      

      // The lookup and hook above run only while the field is null. Deactivate unhooks and nulls
      // it, so each activation adds one handler and each deactivation removes it.
      CMenuSystem.Instance.ActiveUserInterfaceMenu = userInterfaceMenu;

      userInterfaceMenu.SetAbilityCount( CGame.Instance.World.LevelInfo );
      userInterfaceMenu.HighlightNothing();

      // Center cursor.
      Rectangle rect = CMenuSystem.Instance.MenuCamera;
      // Centre of the menu camera rectangle, e.g. X 0 and Width 640 give 320.
      userInterfaceMenu.CursorPos = new Point( rect.X + rect.Width / 2, rect.Y + rect.Height / 2 );


      CWorld world = CGame.Instance.World;
      Camera camera = CGame.Instance.RenderSystem.Camera;
      // In every branch the call with true as second argument is turned off at X 0, and the call
      // with false at the right edge. If the level is exactly one camera wide, both are off. At
      // the left edge only the false-side button is on, at X equal to LevelWidth minus camera
      // width only the true-side one is on, and anywhere between both are on.
      if ( world.LevelInfo.LevelWidth == camera.Size.Width )
      {
        userInterfaceMenu.EnableScrollButton( false, true );
        userInterfaceMenu.EnableScrollButton( false, false );
      }
      else if ( camera.Position.X == 0 )
      {
        userInterfaceMenu.EnableScrollButton( false, true );
        userInterfaceMenu.EnableScrollButton( true, false );
      }
      else if ( camera.Position.X == world.LevelInfo.LevelWidth - camera.Size.Width )
      {
        userInterfaceMenu.EnableScrollButton( true, true );
        userInterfaceMenu.EnableScrollButton( false, false );
      }
      else
      {
        userInterfaceMenu.EnableScrollButton( true, true );
        userInterfaceMenu.EnableScrollButton( true, false );
      }
      
      isActive = true;
    }

    //----------------------------------------------------------------------
    // Update camera view while the user interface is scrolling.
    public void Update( float dt )
    {
      if ( userInterfaceMenu.ScrollDirection != 0 )
      {
        // Move the camera.
        if ( userInterfaceMenu.ScrollDirection < 0 )
        {
          // Only the sign of ScrollDirection matters; its size does not scale the speed.
          partialScroll -= scrollSpeed * dt;
        }
        else
        {
          partialScroll += scrollSpeed * dt;
        }
        
        int scrollAmount = 0;
        // Ceiling for negatives and Floor for positives both round toward zero, so the remainder
        // keeps the sign of the motion: -2.7 moves -2 and keeps -0.7, and 2.7 moves 2 and keeps
        // 0.7.
        if ( partialScroll < 0 )
        {
          scrollAmount = (int)Math.Ceiling( partialScroll );
        }
        else
        {
          scrollAmount = (int)Math.Floor( partialScroll );
        }
        partialScroll -= scrollAmount;

        CWorld world = CGame.Instance.World;
        Camera camera = CGame.Instance.RenderSystem.Camera;
        // Clamp so the camera stays inside the level: LevelWidth 1000, X 600 and width 320 allow
        // at most 80. The remainder was already reduced by the unclamped amount, so any excess
        // past the edge is dropped.
        if ( scrollAmount > 0 )
        {
          scrollAmount = Math.Min( scrollAmount, world.LevelInfo.LevelWidth -
            ( camera.Position.X + camera.Size.Width ) );
        }
        else
        {
          // Also reached when scrollAmount is 0; with X not below 0 this gives Max(0, -X) = 0.
          scrollAmount = Math.Max( scrollAmount, - camera.Position.X );
        }

        camera.Position = new Point( camera.Position.X + scrollAmount, 
          camera.Position.Y );

        // A zero move can also mean the fraction has not yet reached a whole pixel, so the button
        // is turned off only if the camera really sits at that edge. Any actual move turns both
        // buttons back on.
        if ( scrollAmount == 0 )
        {
          if ( userInterfaceMenu.ScrollDirection < 0 )
          {
            if ( camera.Position.X == 0 )
            {
              userInterfaceMenu.EnableScrollButton( false, true );
            }
          }
          else if ( userInterfaceMenu.ScrollDirection > 0 )
          {
            if ( camera.Position.X == world.LevelInfo.LevelWidth - camera.Size.Width )
            {
              userInterfaceMenu.EnableScrollButton( false, false );
            }
          }
        }
        else
        {
          userInterfaceMenu.EnableScrollButton( true, true );
          userInterfaceMenu.EnableScrollButton( true, false );
        }
      }
      else
      {
        // Drops any leftover fraction once scrolling stops, so it does not carry into the next
        // scroll.
        partialScroll = 0;
      }

      // The world runs only when the menu is not scrolling, no menu is open, the cursor is off and
      // pause is off. This is set again every frame.
      if ( userInterfaceMenu.ScrollDirection != 0
        || CMenuSystem.Instance.ActiveMenu != null
        || userInterfaceMenu.CursorEnabled
        || userInterfaceMenu.Pause)
      {
        CGame.Instance.World.Paused = true;
      }
      else
      {
        CGame.Instance.World.Paused = false;
      }

      // Fast-forward mirrors the menu toggle every frame.
      CWorld.Instance.Fastforward = userInterfaceMenu.FastForward;
    }

    //////////////////////////////////////////////////////////////////////
    public void Deactivate()
    {
      // Check if the system is not active.
      if ( !isActive )
      {
        return;
      }

      CMenuSystem.Instance.ActiveUserInterfaceMenu = null;

      // A new delegate for the same target and method compares equal to the one added in Activate,
      // so this removes that handler.
      userInterfaceMenu.VetoCursorHighlight -= new CUserInterfaceMenu.VetoCursorHighlightHandler( OnVetoCursorHighlight );
      // After this, AddAbility, UpdateStatus, ForceUserUnpause and Update throw until Activate
      // runs again.
      userInterfaceMenu = null;

      isActive = false;
    }


    #region IDisposable Members

    //----------------------------------------------------------------------
    // Description: Release all memory used by the system.
    public void Dispose()
    {
      // Calling Dispose a second time does nothing, because Deactivate returns early once isActive
      // is false.
      Deactivate();
    }

    #endregion

    //----------------------------------------------------------------------
    internal virtual void OnKeyDown( KeyEventArgs args, ref bool passOn )
    {
      // Only the active check is present; passOn is left as the caller set it.
      if ( !isActive )
        return;
    }

    //----------------------------------------------------------------------
    internal virtual void OnKeyUp( KeyEventArgs args, ref bool passOn )
    {
      if ( !isActive )
        return;
    }

    //----------------------------------------------------------------------
    internal virtual void OnMouseDown( MouseEventArgs args, ref bool passOn )
    {
      if ( !isActive )
        return;

      Point screenPoint = new Point( args.X, args.Y );
      // Clicks are matched against cavemen in world coordinates. The bool result of
      // ApplySelectedAbility is not used here.
      Point worldPoint = CGame.Instance.RenderSystem.ScreenToWorld( screenPoint );

      ApplySelectedAbility( worldPoint );
    }

    //----------------------------------------------------------------------
    internal virtual void OnMouseMove( MouseEventArgs args, ref bool passOn )
    {
      if ( !isActive )
        return;
    }

    //----------------------------------------------------------------------
    internal virtual void OnMouseUp( MouseEventArgs args, ref bool passOn )
    {
      if ( !isActive )
        return;
    }

    //----------------------------------------------------------------------
    // Handler for veto cursor highlight.
    private void OnVetoCursorHighlight( ArrayList cavemen, ref bool highlight )
    {
      // First get the selected ability from the ui.
      Caveman.Ability ability = userInterfaceMenu.SelectedAbility;
      if ( ability == Caveman.Ability.None )
      {
        // Without a selected ability nothing is highlighted.
        highlight = false;
        return;
      }

      // Select caveman.
      Caveman selectedCaveman = SelectCaveman( cavemen, ability );
      // Highlights exactly when SelectCaveman would pick someone from the given list, using the
      // same preference order that a click uses.
      if ( selectedCaveman != null )
        highlight = true;
      else
        highlight = false;
    }

    //----------------------------------------------------------------------
    // Select a caveman of preference from the list of cavemen given.
    // First select a walking caveman that is not busy allready. If none
    // were found select a caveman that is not busy allready. If none was
    // found select the first available caveman (the list include cavemen
    // that arent free).
    private Caveman SelectCaveman( ArrayList cavemen, Caveman.Ability ability )
    {
      Caveman caveman = null;

      // The order actually applied is as follows. For Thrower or Blocker only, if all free valid
      // cavemen walk the same way, take the one farthest ahead. Otherwise take the first valid one
      // already holding Blocker or Thrower. Otherwise take the first free valid one. Then, for
      // Thrower or Blocker only, if all valid ones walk the same way, take the one farthest ahead.
      // Otherwise take the first valid one. The result is null only when no caveman can take the
      // ability.
      ExtractValidCavemen( cavemen, ability, tempProcessedCavemenValid );
      ExtractFreeCavemen( tempProcessedCavemenValid, tempProcessedCavemenValidFree );

      //------------
      // Now evaluate the result.
      bool selectedWell = false;

      // First try with caveman that can walk an is free.
      Caveman c;
      if ( ability == Caveman.Ability.Thrower ||
        ability == Caveman.Ability.Blocker )
      {
        if ( AnalyzeAllWalkingSameDirection( tempProcessedCavemenValidFree ) )
        {
          selectedWell = true;
          caveman = tempProcessedCavemenValidFree[ 0 ] as Caveman;
          // Any movement state other than WalkLeft counts as rightward. Walking left gives dir -1,
          // so between X 40 and 60 the test -40 > -60 picks 40, the leftmost one, which is the one
          // leading.
          int dir = ( caveman.MovementState == CavemanMovementState.WalkLeft ) ?
            -1 : 1;
          for ( int i = 1; i < tempProcessedCavemenValidFree.Count; ++ i )
          {
            c = tempProcessedCavemenValidFree[ i ] as Caveman;
            if ( dir * c.Position.X > dir * caveman.Position.X )
            {
              caveman = c;
            }
          }
        }
      }

      // Try with a caveman that is busy allready as blocker or thrower.
      if  ( !selectedWell && tempProcessedCavemenValid.Count > 0 )
      {
        // Checks HasAbility, not ActiveAbility, so this finds cavemen that are valid but hold one
        // of these two abilities.
        for ( int i = 0; i < tempProcessedCavemenValid.Count; ++ i )
        {
          c = tempProcessedCavemenValid[ i ] as Caveman;
          if ( c.HasAbility( Caveman.Ability.Blocker ) ||
            c.HasAbility( Caveman.Ability.Thrower ) )
          {
            caveman = c;
            selectedWell = true;
            break;
          }
        }
      }

      // Try with a caveman that is free.
      if ( !selectedWell && tempProcessedCavemenValidFree.Count > 0 )
      {
        // Reached when the steps above picked no one but some valid caveman is free.
        caveman = tempProcessedCavemenValidFree[ 0 ] as Caveman;
        selectedWell = true;
      }

      // Try with a walking caveman if ability is blocker or thrower.
      if ( !selectedWell )
      {
        if ( ability == Caveman.Ability.Thrower ||
          ability == Caveman.Ability.Blocker )
        {
          // Same farthest-ahead rule as above, but over all valid cavemen, free or not.
          if ( AnalyzeAllWalkingSameDirection( tempProcessedCavemenValid ) )
          {
            selectedWell = true;
            caveman = tempProcessedCavemenValid[ 0 ] as Caveman;
            int dir = ( caveman.MovementState == CavemanMovementState.WalkLeft ) ?
              -1 : 1;
            for ( int i = 1; i < tempProcessedCavemenValid.Count; ++ i )
            {
              c = tempProcessedCavemenValid[ i ] as Caveman;
              if ( dir * c.Position.X > dir * caveman.Position.X )
              {
                caveman = c;
              }
            }
          }
        }
      }


      // Last resort: the first valid caveman in list order.
      if ( !selectedWell && tempProcessedCavemenValid.Count > 0 )
      {
        caveman = tempProcessedCavemenValid[ 0 ] as Caveman;
        selectedWell = true;
      }

      //------------
      return caveman;
    }

    //----------------------------------------------------------------------
    private void ExtractValidCavemen( ArrayList cavemen, Caveman.Ability ability, ArrayList result )
    {
      // Cleared first because the result list is reused between calls.
      result.Clear();

      Caveman caveman = null;
      for ( int i = 0; i < cavemen.Count; ++i )
      {
        caveman = cavemen[ i ] as Caveman;
        // CanAssignAbility alone decides validity; the list order is kept.
        if ( caveman.CanAssignAbility( ability ) )
        {
          result.Add( caveman );
        }
      }
    }

    //----------------------------------------------------------------------
    private void ExtractFreeCavemen( ArrayList cavemen, ArrayList result )
    {
      result.Clear();

      Caveman caveman = null;
      for ( int i = 0; i < cavemen.Count; ++i )
      {
        caveman = cavemen[ i ] as Caveman;
        // "Free" here means no active ability.
        if ( caveman.ActiveAbility == Caveman.Ability.None )
        {
          result.Add( caveman );
        }
      }
    }

    //----------------------------------------------------------------------
    private bool AnalyzeAllWalkingSameDirection( ArrayList cavemen )
    {
      // An empty list returns false, so callers only index [0] when the list holds at least one
      // caveman.
      if ( cavemen.Count < 1 )
        return false;

      Caveman caveman = cavemen[ 0 ] as Caveman;
      CavemanMovementState movState = caveman.MovementState;

      // Starts at index 0, so the first caveman's Walking state is checked too, not only its
      // direction.
      for ( int i = 0; i < cavemen.Count; ++i )
      {
        caveman = cavemen[ i ] as Caveman;
        if ( ( caveman.CavemanState != Caveman.StateID.Walking ) ||
          ( caveman.MovementState != movState )  )
          return false;
      }

      return true;
    }

    //----------------------------------------------------------------------
    // Select the first caveman the cursor points at and apply selected
    // ability.
    // Returns true if a caveman was found and ability applied.
    private bool ApplySelectedAbility( Point worldPoint )
    {
      // First get the selected ability from the ui.
      Caveman.Ability ability = userInterfaceMenu.SelectedAbility;
      if ( ability == Caveman.Ability.None )
      {
        return false;
      }

      // Now find cavemen below the cursor.
      if ( CGame.Instance.World.GetCavemen( worldPoint, tempCavemen, userInterfaceMenu.Pause ) )
      {
        // Select caveman.
        Caveman selectedCaveman = SelectCaveman( tempCavemen, ability );

        // Set the ability on the selected caveman.
        if ( ( selectedCaveman != null ) && ( ability != Caveman.Ability.None ) )
        {
          // Sound and count change only when the caveman accepts the ability. A refused assignment
          // leaves the count as it was.
          if ( selectedCaveman.AssignAbility( ability ) )
          {
            // Play clik sound.
            CGame.Instance.SoundSystem.MenuSounds.Play( (int)PredefinedMenuSounds.Sounds.ApplyAbility, true );
            
            // Dec ability count in ui.
            userInterfaceMenu.DecAbilityCount( ability );

            return true;
          }
        }
        // Reached when no caveman was picked or the assignment was refused.
        tempCavemen.Clear();
      }

      // Also returned when GetCavemen found nothing under the point.
      return false;
    }
  }
}
