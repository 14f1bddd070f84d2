using UnityEngine;
using Calsavia;

/// <summary>
/// A simple soul controller
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class SoulController : MonoBehaviour
{
    // Rigidbody reference
    private Rigidbody m_Body;

    // Target transform and vectors
    private Transform m_TargetTrans;
    private Vector3 m_TargetPos;
    private bool m_RelativeRotationOffset = false;

    // Controller settings
    [SerializeField] private float m_MoveSpeed = 4;

    [SerializeField] private float m_Acceleration = 4;
    [SerializeField] private float m_MaxDistance = 4;
    [SerializeField] private ForceMode m_ForceMode = ForceMode.Acceleration;

    // Returns the world target position for this soul
    private Vector3 GetTargetPosition()
    {
        // With a transform, the offset follows its rotation when m_RelativeRotationOffset is set
        // and stays world-aligned otherwise; without one, m_TargetPos is a world position.
        return m_TargetTrans ? m_TargetTrans.position + (m_RelativeRotationOffset ? m_TargetTrans.rotation * m_TargetPos : m_TargetPos) : m_TargetPos;
    }

    // Returns the world direction to the target
    private Vector3 GetTargetDir()
    {
        return GetTargetPosition() - m_Body.position;
    }

    // Sets the target world position
    public void SetTargetPos(Vector3 target)
    {
        m_TargetPos = target;
        // Clearing the transform makes m_TargetPos a world position again.
        m_TargetTrans = null;
    }

    // Sets the target world transform
    public void SetTargetPos(Transform trans)
    {
        // This overload keeps relativeRotationOffset at its default, true.
        SetTargetPos(trans, Vector3.zero);
    }

    // Sets the target world transform
    public void SetTargetPos(Transform trans, Vector3 offset, bool relativeRotationOffset = true)
    {
        m_TargetTrans = trans;
        m_TargetPos = offset;
        m_RelativeRotationOffset = relativeRotationOffset;
    }

    public void Teleport(Vector3 TargetPos)
    {
        m_Body.position = TargetPos;
    }

    private void Start()
    {
        // m_Body exists only after Start, which Teleport and FixedUpdate depend on.
        m_Body = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        UpdateBaseLogical();
    }

    private void UpdateBaseLogical()
    {
        Vector3 dir = GetTargetDir();
        float distance = dir.magnitude;
        // At zero distance 1 / distance is infinity and dir becomes NaN, which is why the force
        // goes through IsValid before use.
        dir *= 1 / distance;

        // Force grows with distance and caps at m_Acceleration from m_MaxDistance on; with
        // defaults, 2 units away gives 2 / 4 * 4 = 2.
        Vector3 targetForce = ((dir * Mathf.Clamp01(distance / m_MaxDistance) * m_Acceleration));

        if (HelperFunctions.IsValid(targetForce))
        {
            m_Body.AddForce(targetForce, m_ForceMode);
        }
    }
}
