/// <summary>
/// Holds a skill effect's name, numeric value and description as plain data, each with a getter and
/// setter; placeholder name and description text stand until set.
/// </summary>
public class EffectSkill
{

  string m_name = "Name Effect";
  float m_valueEffet;

  string m_description = "description loading...";

  public float GetValueEffet() => m_valueEffet;
  public string GetName() => m_name;

  public string GetDescription() => m_description;

  public void SetValueEffet(float _valueEffet)
  {
    m_valueEffet = _valueEffet;
  }

  public void SetName(string _name)
  {
    m_name = _name;
  }

  public void SetDescription(string _description)
  {
    m_description = _description;
  }
}
