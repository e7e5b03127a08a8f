/*
 * Declares the hub for player input: the game injects cell, press, click and entity events, input
 * modes are started and stopped with a commit or cancel, and OnInputModeChanged announces a switch
 * of mode.
 */
using System;
using GalsaNia.Core.Game.Entities;

namespace GalsaNia.Core.Game.Input
{
	public interface IInputManager
	{
		float HandledTouchX { get; set; }

		float HandledTouchY { get; set; }

		bool SchouldScrollAtBorder { get; }

		Cell CurrentCell { get; }

		IInputMode DefaultInputMode { get; set; }

		IWorldPositionProvider WorldView { get; set; }

		event EventHandler OnInputModeChanged;

		void StartInputMode(IInputMode inputMode);

		void StopInputMode(InputModeStop stop);

		void InjectCurrentCell(Cell cell);

		void InjectClicked(Cell cell);

		void InjectEntitySelected(GameEntity gameEntity);

		void InjectEntityHeldDown(GameEntity gameEntity);

		void InjectDown(Cell cell, GameEntity gameEntity);

		void InjectUp(Cell cell);

		void InjectDoubleClick(Cell cell);

		IInputMode GetCurrentInputMode();

		bool IsDefaultInputMode();

		bool Handles(Cell cell);
	}
}
