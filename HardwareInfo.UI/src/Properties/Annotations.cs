using System;

namespace HardwareInfo.UI.Properties {
    /// <summary>
    /// ImplicitUseKindFlags 在具有指定条件的情况下为访问声明隐式使用，该访问阻止
    /// 找到编译时用法。
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>声明的成员已阅读</summary>
        Access = 1,
        /// <summary>声明的成员具有写操作</summary>
        Assign = 2,
        /// <summary>声明的类型通过默认构造函数实例化</summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>声明的类型使用其他构造函数实例化</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// ImplicitUseTargetFlags 指定标记实体的哪一部分。
    /// Itself = 类型、方法、类型成员...
    /// Members = 类型成员
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags {
        Default = Itself,
        /// <summary>用于标记的类型或方法</summary>
        Itself = 1,

        /// <summary>
        /// 对于一个类型来说，其成员都应被看作使用中。
        /// </summary>
        Members = 2,
        WithMembers = Itself | Members,
    }

    /// <summary>
    /// AssertionConditionType 指定参数必须满足的条件。
    /// </summary>
    public enum AssertionConditionType {
        /// <summary>指示形参为 true 值</summary>
        IS_TRUE = 0,
        /// <summary>指示形参为 false 值</summary>
        IS_FALSE = 1,
        /// <summary>指示形参为 null 值</summary>
        IS_NULL = 2,
        /// <summary>指示形参为非 null 值</summary>
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// CollectionAccessType 描述集合的可能访问类型
    /// </summary>
    [Flags]
    public enum CollectionAccessType {
        /// <summary>方法不使用或不修改集合</summary>
        None = 0,
        /// <summary>方法只从集合中读取值</summary>
        Read = 1,
        /// <summary>
        /// 方法能够修改现有的项目。可包括 Read。
        /// </summary>
        ModifyExistingContent = 2,
        /// <summary>
        /// 方法可能添加或删除项目。可包括 ModifyExistingContent。
        /// </summary>
        UpdatedContent = 6,
    }
}
