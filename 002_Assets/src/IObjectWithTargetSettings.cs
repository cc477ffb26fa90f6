// An object the editor's target settings apply to (which faction it targets).
public interface IObjectWithTargetSettings
{
	void SetTargetBehaviour(CustomBattleData.CustomBattleObject.ObjectTargetBehaviour behaviour);
}
