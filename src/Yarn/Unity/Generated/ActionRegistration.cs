using UnityEngine;

namespace Yarn.Unity.Generated
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("YarnActionAnalyzer", "1.0.0.0")]
    public class ActionRegistration
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void AddRegisterFunction()
        {
            Actions.AddRegistrationMethod(RegisterActions);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("YarnActionAnalyzer", "1.0.0.0")]
        public static void RegisterActions(IActionRegistration target, RegistrationType registrationType)
        {
        }
    }
}
