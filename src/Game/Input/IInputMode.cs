namespace GalsaNia.Core.Game.Input
{
	/// <summary>
	///   A way of handling the player's input; the InputManager passes input to the current one.
	/// </summary>
	public interface IInputMode
	{
		void Start();

		void Commit();

		void Cancel();

		void SetCurrentCell(Cell cell);

		void OnClicked(Cell cell);

		void OnEntitySelected(GalsaNia.Core.Game.Entities.GameEntity entity);

		void SetDown(bool down, Cell cell, GalsaNia.Core.Game.Entities.GameEntity entity);

		bool IsHotZone(Cell cell);

		bool ShouldScrollAtBorder { get; }

		void OnEntityHeldDown(GalsaNia.Core.Game.Entities.GameEntity entity);
	}
}
