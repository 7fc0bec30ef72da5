/*
 * Abstract base for marks drawn on a canvas, giving every virtual member a neutral default:
 * HitTest finds nothing, MarkType is 0, Draw and Deselect do nothing, and IsCreateYet is true.
 * Subclasses override only what applies to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalteTro_CS
{
    public abstract class USMark
    {
        protected float textSize = 30;

        //加上文字大小
        public void SetTextSize(float size)
        {
            textSize = size;
        }

        //点击检测
        public virtual USMark HitTest(Point point)
        {
            return null;
        }

        //取消选择
        public virtual void Deselect()
        {
        }

        //返回mark类型
        public virtual int MarkType()
        {
            return (0);
        }

        //描绘
        public virtual void Draw(Canvas canvas, Object obj = null)
        {

        }

        //检测是否创建完成
        public virtual bool IsCreateYet()
        {
            return true;
        }
    }
}
