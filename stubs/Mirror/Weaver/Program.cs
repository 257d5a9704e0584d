// Replacement for Mirror's weaver, run by the build on the compiled game assembly (Assembly-CSharp), in place.
// It does three things and nothing more:
//  - a [Command] whose NetworkConnectionToClient argument is null gets the calling client's connection (the host's);
//  - a [TargetRpc] runs only when its target is the local client's connection, otherwise the call is recorded on it;
//  - an assignment to a [SyncVar(hook = ...)] field calls the hook when the value changes.
// Running it twice changes nothing more.
using System;
using System.Linq;
using Mirror;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

static class Program
{
    const string Marker = "Mirror.Weaved";

    static int Main(string[] args)
    {
        string path = args[0];
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(System.IO.Path.GetDirectoryName(path));
        foreach (var dir in args.Skip(1)) resolver.AddSearchDirectory(dir);
        bool symbols = System.IO.File.Exists(System.IO.Path.ChangeExtension(path, ".pdb"));
        using var assembly = AssemblyDefinition.ReadAssembly(path, new ReaderParameters { AssemblyResolver = resolver, ReadSymbols = symbols, InMemory = true });
        var module = assembly.MainModule;
        if (module.Types.Any(t => t.FullName == Marker)) return 0;
        module.Types.Add(new TypeDefinition("Mirror", "Weaved", TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed, module.TypeSystem.Object));

        var types = module.GetTypes().ToList();
        foreach (var method in types.SelectMany(t => t.Methods).Where(m => m.HasBody).ToList())
        {
            if (Has(method, typeof(CommandAttribute))) WeaveCommand(module, method);
            if (Has(method, typeof(TargetRpcAttribute))) WeaveTargetRpc(module, method);
        }
        var setters = types.SelectMany(t => t.Fields.Select(f => (t, f)))
            .Where(p => Hook(p.f) != null)
            .ToDictionary(p => p.f, p => MakeSetter(module, p.t, p.f));
        foreach (var method in types.SelectMany(t => t.Methods).Where(m => m.HasBody && !m.IsConstructor && !setters.ContainsValue(m)).ToList())
            foreach (var ins in method.Body.Instructions.Where(i => i.OpCode == OpCodes.Stfld).ToList())
                if (ins.Operand is FieldReference fr && setters.TryGetValue(fr.Resolve(), out var setter))
                {
                    ins.OpCode = OpCodes.Call;
                    ins.Operand = setter;
                }
        assembly.Write(path, new WriterParameters { WriteSymbols = symbols });
        return 0;
    }

    static bool Has(ICustomAttributeProvider p, Type attribute) => p.CustomAttributes.Any(a => a.AttributeType.FullName == attribute.FullName);

    static string Hook(FieldDefinition f) =>
        f.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == typeof(SyncVarAttribute).FullName)?
            .Fields.FirstOrDefault(x => x.Name == "hook").Argument.Value as string;

    /// <summary>if (conn == null) conn = NetworkServer.localConnection;</summary>
    static void WeaveCommand(ModuleDefinition module, MethodDefinition method)
    {
        var conn = method.Parameters.FirstOrDefault(p => p.ParameterType.FullName == typeof(NetworkConnectionToClient).FullName);
        if (conn == null) return;
        // Mirror's weaver replaces a client-side Command body with code that sends the arguments
        // to the server. Here the body stays and runs where it is called, and only a null
        // connection argument is filled in first.
        var il = method.Body.GetILProcessor();
        var first = method.Body.Instructions[0];
        var getLocal = module.ImportReference(typeof(NetworkServer).GetProperty(nameof(NetworkServer.localConnection)).GetGetMethod());
        il.InsertBefore(first, il.Create(OpCodes.Ldarg, conn));
        il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
        il.InsertBefore(first, il.Create(OpCodes.Call, getLocal));
        il.InsertBefore(first, il.Create(OpCodes.Starg, conn));
    }

    /// <summary>if (!Weaved.TargetRpcRunsHere(this, conn, "Name", new object[] { args })) return;</summary>
    static void WeaveTargetRpc(ModuleDefinition module, MethodDefinition method)
    {
        var il = method.Body.GetILProcessor();
        var first = method.Body.Instructions[0];
        var target = method.Parameters.FirstOrDefault(p => p.ParameterType.FullName == typeof(NetworkConnection).FullName || p.ParameterType.FullName == typeof(NetworkConnectionToClient).FullName);
        var rest = method.Parameters.Where(p => p != target).ToList();
        var seq = new System.Collections.Generic.List<Instruction> { il.Create(OpCodes.Ldarg_0) };
        seq.Add(target == null ? il.Create(OpCodes.Ldnull) : il.Create(OpCodes.Ldarg, target));
        seq.Add(il.Create(OpCodes.Ldstr, method.Name));
        seq.Add(il.Create(OpCodes.Ldc_I4, rest.Count));
        seq.Add(il.Create(OpCodes.Newarr, module.TypeSystem.Object));
        for (int i = 0; i < rest.Count; i++)
        {
            seq.Add(il.Create(OpCodes.Dup));
            seq.Add(il.Create(OpCodes.Ldc_I4, i));
            seq.Add(il.Create(OpCodes.Ldarg, rest[i]));
            if (rest[i].ParameterType.IsValueType) seq.Add(il.Create(OpCodes.Box, rest[i].ParameterType));
            seq.Add(il.Create(OpCodes.Stelem_Ref));
        }
        seq.Add(il.Create(OpCodes.Call, module.ImportReference(typeof(Weaved).GetMethod(nameof(Weaved.TargetRpcRunsHere)))));
        seq.Add(il.Create(OpCodes.Brtrue, first));
        seq.Add(il.Create(OpCodes.Ret));
        foreach (var ins in seq) il.InsertBefore(first, ins);
    }

    /// <summary>static void Network_field(T obj, F value) { old = obj.field; obj.field = value; if (changed) obj.hook(old, value); }</summary>
    static MethodDefinition MakeSetter(ModuleDefinition module, TypeDefinition type, FieldDefinition field)
    {
        var hook = type.Methods.FirstOrDefault(m => m.Name == Hook(field) && m.Parameters.Count == 2
            && m.Parameters.All(p => p.ParameterType.FullName == field.FieldType.FullName))
            ?? throw new InvalidOperationException($"No hook {Hook(field)}({field.FieldType.Name}, {field.FieldType.Name}) on {type.Name}");
        // Mirror's weaver generates an instance property setter that also marks the SyncVar dirty
        // for sending and guards the hook against re-entry. This setter is static and does
        // neither. Because it takes the object first and the value second, it matches the stack
        // that stfld expects, so each stfld on the field can become a call to it.
        var setter = new MethodDefinition("Network_" + field.Name, MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig, module.TypeSystem.Void);
        setter.Parameters.Add(new ParameterDefinition("obj", ParameterAttributes.None, type));
        setter.Parameters.Add(new ParameterDefinition("value", ParameterAttributes.None, field.FieldType));
        var old = new VariableDefinition(field.FieldType);
        setter.Body.Variables.Add(old);
        var changed = new GenericInstanceMethod(module.ImportReference(typeof(Weaved).GetMethod(nameof(Weaved.SyncVarChanged))));
        changed.GenericArguments.Add(field.FieldType);
        var il = setter.Body.GetILProcessor();
        var end = il.Create(OpCodes.Ret);
        il.Append(il.Create(OpCodes.Ldarg_0));
        il.Append(il.Create(OpCodes.Ldfld, field));
        il.Append(il.Create(OpCodes.Stloc, old));
        il.Append(il.Create(OpCodes.Ldarg_0));
        il.Append(il.Create(OpCodes.Ldarg_1));
        il.Append(il.Create(OpCodes.Stfld, field));
        il.Append(il.Create(OpCodes.Ldloc, old));
        il.Append(il.Create(OpCodes.Ldarg_1));
        il.Append(il.Create(OpCodes.Call, changed));
        il.Append(il.Create(OpCodes.Brfalse, end));
        il.Append(il.Create(OpCodes.Ldarg_0));
        il.Append(il.Create(OpCodes.Ldloc, old));
        il.Append(il.Create(OpCodes.Ldarg_1));
        il.Append(il.Create(hook.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, hook));
        il.Append(end);
        type.Methods.Add(setter);
        return setter;
    }
}
